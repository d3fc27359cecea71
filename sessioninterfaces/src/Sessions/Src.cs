/*
 * Keeps an in-memory collection of sessions along with a shadow dictionary that records whether
 * each session was last added or removed. Add, Remove, RemoveAt and Clear, plus handlers on the
 * collection's add and remove events, update that dictionary. Save walks the dictionary, writing
 * each added session as XML and deleting the file of each removed one. Load empties both and
 * rebuilds the collection from every matching file in the folder.
 */
using sessioninterfaces.Collection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
namespace sessioninterfaces.Sessions
{
	/// <summary>
	/// base implementation of all sessions
	/// </summary>
	public class SessionManager<TClass> : SessionManagerBase<TClass, SessionCollection<TClass>> where TClass : ISession
	{
		/// <summary>
		/// we don't want to save(.ses) files
		/// </summary>
		protected const string SESSION_EXTENSION = ".xml";
		private string _path; // contains directory
		/// <summary>
		/// Only the latest state per session is kept, so a session added and then removed is marked
		/// Removed, and Save deletes its file rather than writing it.
		/// </summary>
		protected Dictionary<TClass, SessionState> shadow = new Dictionary<TClass, SessionState>();
		public SessionCollection<TClass> SessionCollection
		{
			get
			{
				return this.Collection;
			}
		}

		public SessionManager(string path)
		{
			_path = path;
			this.Collection.AddEvent += new EventHandler<CollectionChangedEventArgs<TClass>>(OnAdd);
			this.Collection.RemoveEvent += delegate(object e, CollectionChangedEventArgs<TClass> x)
			{
				// The indexer assignment overwrites any earlier Added mark.
				if (shadow.ContainsKey(x.Element))
					shadow[x.Element] = SessionState.Removed;
				else
					shadow.Add(x.Element, SessionState.Removed);
			};
		}
		public SessionCollection<TClass> Filter(sessioninterfaces.Session.SessionFilter<TClass> filter)
		{
			return filter.Filter(this.Collection);
		}

		public void Add(TClass session)
		{
			this.shadow[session] = SessionState.Added;
			this.Collection.Add(session);
		}

		public bool Contains(TClass session)
		{
			return this.Collection.Contains(session);
		}

		public void Remove(TClass session)
		{
			// A session that is not in the collection gets no shadow entry, so Save does nothing
			// for it.
			if (this.Collection.Contains(session))
				shadow[session] = SessionState.Removed;
			this.Collection.Remove(session);
		}
		public void RemoveAt(int index)
		{
			this.shadow[this.Collection[index]] = SessionState.Removed;
			this.Collection.RemoveAt(index);
		}
		public void Clear()
		{
			// Marks are set before clearing because the sessions can no longer be enumerated
			// afterwards.
			foreach (TClass session in this.Collection)
				this.shadow[session] = SessionState.Removed;
			this.Collection.Clear();
		}

		private string Format(TClass e)
		{
			// The name depends only on generation time and provider, so two sessions sharing both
			// map to one file.
			return string.Format(
				"{0}_{1}.{2}",
					EllaVanLib.AD_Utils.ConstructFileName(e.DateTimeGenerated),
					e.Provider.ToString(),
					SESSION_EXTENSION
				);
		}

		/// <summary>
		/// writes added sessions to files and deletes the files of removed sessions.
		/// </summary>
		public override void Save()
		{
			foreach (KeyValuePair<TClass, SessionState> pair in this.shadow)
			{
				string filename = Path.Combine(this._path, Format(pair.Key));
				if (pair.Value == SessionState.Removed)
				{
					// Checking first lets a session that was never written be removed without
					// error.
					if (File.Exists(filename))
						File.Delete(filename);
				}
				if (pair.Value == SessionState.Added)
				{
					string xml = EllaVanLib.XmlUtility.Obj2XmlStr(pair.Key);
					File.WriteAllText(filename, xml);
				}
			}
		}
		public override void Load()
		{
			this.Collection.Clear();
			this.shadow.Clear();
			string[] files = Directory.GetFiles(this._path, "*" + SESSION_EXTENSION);
			foreach (string file in files)
			{
				// A file that cannot be read or converted is skipped, so the rest still load.
				try
				{
					string xml = File.ReadAllText(file);
					TClass session = EllaVanLib.XmlUtility.XmlStr2Obj<TClass>(xml);
					this.Collection.Add(session);
				}
				catch { }

			}
		}
		/// <summary>
		/// Marks the element Added whether or not it was tracked before.
		/// </summary>
		private void OnAdd(object e, CollectionChangedEventArgs<TClass> x)
		{
			if (shadow.ContainsKey(x.Element))
				shadow[x.Element] = SessionState.Added;
			else
				shadow.Add(x.Element, SessionState.Added);
		}

	}
}
namespace sessioninterfaces.Sessions
{
	/// <summary>
	/// base implementation of all sessions
	/// </summary>
	public abstract class SessionManagerBase<TClass, TCollection> : sessioninterfaces.Collection.CollectionManagerBase<TClass, TCollection> where TCollection : new()
	{

		public TCollection SessionCollection
		{
			get
			{
				return this.Collection;
			}
		}

	}
}
