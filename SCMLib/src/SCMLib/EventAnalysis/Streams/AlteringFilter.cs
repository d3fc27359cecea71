/*
 * Base for stream filters that can rewrite or drop each item: Mangle edits the item in place and
 * returns false to discard it.
 */
namespace SCMLib.EventAnalysis.Streams {
	public abstract class AlteringFilter<T> : Filter<T> {
		protected abstract bool Mangle(ref T t);

		#region Filter<T> Members
		
		/// <summary>
		/// Skips rejected items until one passes; a null from Input ends reading with default(T).
		/// </summary>
		protected override T Read() {
			while (true) {
				T t = Input.Read();
				if (t != null) {
					if (!Mangle(ref t))
						continue;
					return t;
				}
				else
					break;
			}
			
			// Data is not available
			return default(T); 
		}

		protected override void Write(T t) {
			if (Mangle(ref t))
				Output.Write(t);
		}

		protected override void Flush() {
			Output.Flush();
		}

		#endregion
	}
}
