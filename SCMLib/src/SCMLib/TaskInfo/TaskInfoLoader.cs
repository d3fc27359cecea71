/*
 * Keeps one XmlSerializer per task-profile version, built once in the static constructor, and
 * passes them to ConfigHelper through a private provider whenever a profile is read or written.
 * Loading starts from either a launch argument string or a managed object name. An XML-config
 * argument yields a profile name, which maps to a config path that is read as a Version2 profile.
 * Any other argument string is parsed into a Version0 profile and then converted to Version2. The
 * save methods write a Version2 profile either to a given path or to the managed object's config
 * path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using SCMLib.ConfigVersion;

namespace SCMLib.TaskInfo
{
    public class TaskInfoLoader
    {
        /// <summary>
        /// Each getter is a plain dictionary lookup, so asking for a type the static constructor
        /// did not register throws KeyNotFoundException.
        /// </summary>
        private sealed class SerializerProvider : IDataSerializerProvider
        {
            public System.Xml.Serialization.XmlSerializer GetSerializerByType(Type type) {
                return m_serializers[type];
            }
            public System.Xml.Serialization.XmlSerializer GetLegacySerializer() {
                return m_serializers[LegacyType];
            }
            public System.Xml.Serialization.XmlSerializer GetCurrentSerializer() {
                return m_serializers[CurrentType];
            }
        }
        static readonly Type CurrentType, LegacyType;
        static readonly Dictionary<Type, XmlSerializer> m_serializers;
        static SerializerProvider m_loader = new SerializerProvider();

        static TaskInfoLoader()
        {
            m_serializers = new Dictionary<Type, XmlSerializer>();
            CurrentType = typeof( Version2.CTaskInfo );
            XmlSerializer currentSer = new XmlSerializer(CurrentType);
            m_serializers[CurrentType] = currentSer;

            LegacyType = typeof( Version0.CTaskInfo );
            // The extra type list lets this serializer handle the Version0 Mon_Info type along
            // with the profile type.
            m_serializers[LegacyType] = new XmlSerializer(LegacyType,
                                                          new Type[] { typeof( Version0.Mon_Info )
                                                          });

            // Version1 is neither the current nor the legacy type, so its serializer can be
            // reached only through GetSerializerByType.
            Type ver1Type = typeof( Version1.CTaskInfo );
            m_serializers[ver1Type] = new XmlSerializer( ver1Type, new Type[] { typeof( Version1.Mon_Info ) } );
        }

        /// <summary>
        /// Returns null when an XML-config argument has no profile name that can be extracted, or
        /// when the parameter line cannot be converted into a Version0 profile.
        /// </summary>
        public static Version2.CTaskInfo LoadTaskInfoFromArgs(string args)
        {
            SCMLib.CmdLineParser cmd = new SCMLib.CmdLineParser(Globals.Edition);
            if (cmd.IsXmlConfig(args))
            {
                string profileName;
                if (cmd.ExtractProfileName(args, out profileName))
                {
                    return Load(profileName);
                }
                return null;
            }
            else
            {
                Version0.CTaskInfo ti = new Version0.CTaskInfo();
                if (!cmd.ConvertParamsLineToTaskInfo(args, ti))
                    return null;
                return ConfigHelper.Convert<Version2.CTaskInfo>(ti);
            }
        }

        public static Version2.CTaskInfo Load(string managedObjectName)
        {
            SCMLib.CmdLineParser cmd = new SCMLib.CmdLineParser(Globals.Edition);
            return LoadFromFile(cmd.GetXmlConfigPath(managedObjectName));
        }

        public static Version2.CTaskInfo LoadFromFile(string path) {
            return ConfigHelper.LoadFromFile<Version2.CTaskInfo>(path, m_loader);
        }

        public static bool SaveFromManagedObject(Version2.CTaskInfo ti, string managedObjectName)
        {
            SCMLib.CmdLineParser cmd = new SCMLib.CmdLineParser(Globals.Edition);
            // Any exception from building the path or from saving becomes a false result, whereas
            // SaveToFile below lets exceptions reach the caller.
            try
            {
                return ConfigHelper.SaveToFile(ti, m_loader, 2u, cmd.GetXmlConfigPath(managedObjectName));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SaveToFile(Version2.CTaskInfo ti, string path) {
            ConfigHelper.SaveToFile(ti, m_loader, 1u, path);
        }
    }
}
