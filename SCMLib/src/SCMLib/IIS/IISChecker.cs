using System;

namespace SCMLib.IIS
{
	/// <summary>
	/// IIS util.
	/// </summary>
	public abstract class IISChecker
	{
		/// <summary>
		/// Determines whether [is II s_ installed].
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if [is II s_ installed]; otherwise, <c>false</c>.
		/// </returns>
		public abstract bool IsIISInstalled();

		/// <summary>
		/// Enables the audit.
		/// </summary>
		public abstract void EnableAudit();

		
		private string warning = String.Empty;

		public string Warning
		{
			get { return warning; }
			protected set { warning = value; }
		}
	}
}
