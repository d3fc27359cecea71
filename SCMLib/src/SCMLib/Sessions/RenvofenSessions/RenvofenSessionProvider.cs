/*
 * Keeps per-managed-object caches of RenvofenSession lists read from a repository path, and loads
 * or saves single RenvofenSession objects as XML through ConfigHelper. The keeper reloads a cached
 * list only when the number of session files on disk differs from the cached count. The loader
 * follows the same pattern as ServerSessionLoader: one serializer built in the static constructor,
 * a private provider serving it, and a write-back after the helper reports an update.
 */
using System;
using System.Collections.Generic;
using SCMLib.RENVOFEN;
using sessioninterfaces;
using SCMLib.TaskInfo.Version2;
using SCMLib.RENVOFEN.RenvofenSessions.Version0;
using System.Xml.Serialization;

namespace SCMLib.Sessions.RenvofenSessions
{
	public class RenvofenSessionKeeper
	{
		/// <summary>
		/// Keys compare ignoring case, so "Server1" and "SERVER1" share one cached list.
		/// </summary>
		Dictionary<string, List<RenvofenSession>> sessionMap = new Dictionary<string, List<RenvofenSession>>(StringComparer.OrdinalIgnoreCase);
		string reposPath;

		public RenvofenSessionKeeper(string reposPath)
		{
			this.reposPath = reposPath;
		}

		public string ReposPath { get { return reposPath; } }

		public List<RenvofenSession> Get(string managedObjectName)
		{

			//load session files and get sessions. If files count has not changed, use sessions from cache
			var sessionFiles = SessionHelper.GetRenvofenSessionFiles(reposPath, managedObjectName);

			// Example: the cache holds 3 sessions and GetRenvofenSessionFiles now returns 4 files,
			// so the list is reloaded; with 3 files the cached list is returned as is.
			if (!sessionMap.ContainsKey(managedObjectName) ||
				sessionMap[managedObjectName].Count != sessionFiles.Count)
				sessionMap[managedObjectName] = SessionHelper.GetRenvofenSessions(reposPath, managedObjectName);

			return sessionMap[managedObjectName];
		}

		/// <summary>
		/// Reads sessions from the repository rather than the cache, so the answer reflects the
		/// files at call time; true when at least number sessions exist.
		/// </summary>
		public bool HasSessions(string managedObjectName, int number)
		{
			return SessionHelper.GetRenvofenSessions(reposPath, managedObjectName).Count >= number;
		}
	}

	public class RenvofenSessionLoader
	{
		static Type renvofenSessionType;
		static Dictionary<Type, XmlSerializer> dict;
		static RenvofenSessionSerializerProvider provider = new RenvofenSessionSerializerProvider();

		static RenvofenSessionLoader()
		{
			dict = new Dictionary<Type, XmlSerializer>();

			renvofenSessionType = typeof(SCMLib.RENVOFEN.RenvofenSessions.Version0.RenvofenSession);
			// No extra types are registered here, unlike the ServerSession serializer.
			var newSerializer = new XmlSerializer(renvofenSessionType);

			dict[renvofenSessionType] = newSerializer;
		}

		public static RenvofenSession LoadFromFile(string path)
		{
			return SCMLib.ConfigVersion.ConfigHelper.LoadFromFile<SCMLib.RENVOFEN.RenvofenSessions.Version0.RenvofenSession>(path, provider);
		}

		public static RenvofenSession LoadFromFileAndUpdate(string path)
		{
			bool updated = false;
			var result = SCMLib.ConfigVersion.ConfigHelper.LoadFromFile<SCMLib.RENVOFEN.RenvofenSessions.Version0.RenvofenSession>(path, out updated, provider);
			if (updated && result != null)
				SaveToFile(result, path);
			return result;
		}

		public static void SaveToFile(RenvofenSession fs, string path)
		{
			SCMLib.ConfigVersion.ConfigHelper.SaveToFile(fs, provider, 0, path);
		}

		private sealed class RenvofenSessionSerializerProvider : SCMLib.ConfigVersion.IDataSerializerProvider
		{
			#region IDataSerializerProvider Members

			public XmlSerializer GetSerializerByType(Type resultType)
			{
				// Throws KeyNotFoundException for any type except RenvofenSession, the only key
				// added.
				return dict[resultType];
			}


			public XmlSerializer GetLegacySerializer()
			{
				// No legacy serializer is offered; the helper receives null.
				return null;
			}

			public XmlSerializer GetCurrentSerializer()
			{
				return dict[renvofenSessionType];
			}

			#endregion
		}
	}
}
