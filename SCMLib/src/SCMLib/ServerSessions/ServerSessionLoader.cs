/*
 * Loads and saves ServerSession objects as XML by handing ConfigHelper a provider that serves one
 * XmlSerializer, built once in the static constructor and kept in a shared dictionary keyed by
 * type. LoadFromFileAndUpdate writes the object back to the same path when the helper reports it
 * was updated.
 */
using System;
using System.Collections.Generic;
using SCMLib.ConfigVersion;
using SCMLib.ServerSessions.Version0;
using System.Xml.Serialization;
using SCMLib.ServerAnalysis;
using SCMLib.ConfigVersion.AuditErrorVersion.Version0;
using SCMLib.ConfigVersion.ReportErrorVersion.Version0;
using SCMLib.ConfigVersion.DatabaseErrorVersion.Version0;

namespace SCMLib.ServerSessions
{
	public class ServerSessionLoader
	{
		static Type serverSessionType;
		static Dictionary<Type, XmlSerializer> dict;
		static ServerSessionSerializerProvider provider = new ServerSessionSerializerProvider();

		static ServerSessionLoader()
		{
			dict = new Dictionary<Type, XmlSerializer>();

			serverSessionType = typeof(ServerSession);
			// Passing these types lets the serializer read and write them where a member is
			// declared as a base type, such as the BaseNode held by ServerSession.Node.
			var newSerializer = new XmlSerializer(serverSessionType,
				new Type[]
					{
						typeof(AuditError), typeof(ReportError), typeof(DatabaseError), typeof(Node), typeof(BaseNode),
						typeof(ServerNode)
					});

			dict[serverSessionType] = newSerializer;
		}

		public static ServerSession LoadFromFile(string path)
		{
			return ConfigHelper.LoadFromFile<ServerSession>(path, provider);
		}

		public static ServerSession LoadFromFileAndUpdate(string path)
		{
			bool updated = false;
			var result = ConfigHelper.LoadFromFile<ServerSession>(path, out updated, provider);
			// Writing back only when updated and non-null leaves unchanged files untouched and
			// never saves a null session.
			if (updated && result != null)
				SaveToFile(result, path);
			return result;
		}

		public static void SaveToFile(ServerSession ss, string path)
		{
			ConfigHelper.SaveToFile(ss, provider, 0, path);
		}

		private sealed class ServerSessionSerializerProvider : IDataSerializerProvider
		{
			public XmlSerializer GetSerializerByType(Type resultType)
			{
				// Throws KeyNotFoundException for any type other than ServerSession, the only key
				// added.
				return dict[resultType];
			}


			public XmlSerializer GetLegacySerializer()
			{
				return null;
			}

			public XmlSerializer GetCurrentSerializer()
			{
				return dict[serverSessionType];
			}
		}
	}
}
