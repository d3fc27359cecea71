/*
 * Stand-in for the COM event collector's task objects (EventCollectorLib): a task configuration
 * that builds the task XML from its setters, and a task result that reads the engine's answer.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace EventCollectorLib
{
    public interface ITaskConfig
    {
        int PreferredAPI { get; set; }
        void SetSavePath(string path);
        void SetEventLog(string eventLog);
        void SetLastPosition(uint lastRecordNumber, uint lastTimeWritten);
        void SetFilter(string filter);
        void AddPolicyAuditEventTypeEx(int category, int status);
        string Commit();
    }

    public class TaskConfigClass : ITaskConfig
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly List<KeyValuePair<int, int>> audit = new List<KeyValuePair<int, int>>();

        public int PreferredAPI { get; set; }

        public void SetSavePath(string path) { values["SavePath"] = path; }

        public void SetEventLog(string eventLog) { values["EventLog"] = eventLog; }

        public void SetLastPosition(uint lastRecordNumber, uint lastTimeWritten)
        {
            values["LastRecord"] = lastRecordNumber.ToString();
            values["LastTime"] = lastTimeWritten.ToString();
        }

        public void SetFilter(string filter) { values["Filter"] = filter; }

        public void AddPolicyAuditEventTypeEx(int category, int status)
        {
            audit.Add(new KeyValuePair<int, int>(category, status));
        }

        public string Commit()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement task = doc.CreateElement("Task");
            doc.AppendChild(task);
            if (!values.ContainsKey("LastRecord"))
                SetLastPosition(0, uint.MaxValue);
            values["PreferredAPI"] = PreferredAPI.ToString();
            foreach (KeyValuePair<string, string> value in values)
                task.AppendChild(doc.CreateElement(value.Key)).InnerText = value.Value ?? string.Empty;
            foreach (KeyValuePair<int, int> policy in audit)
            {
                XmlElement element = (XmlElement)task.AppendChild(doc.CreateElement("AuditPolicy"));
                element.SetAttribute("Category", policy.Key.ToString());
                element.SetAttribute("Status", policy.Value.ToString());
            }
            return doc.OuterXml;
        }
    }

    public interface ITaskResult
    {
        string EventLog { get; }
        string EventFileName { get; }
        string Warning { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
        void Init(string resultXml);
    }

    public class TaskResultClass : ITaskResult
    {
        public string EventLog { get; private set; }
        public string EventFileName { get; private set; }
        public string Warning { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorText { get; private set; }

        public void Init(string resultXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(resultXml);
            XmlElement root = doc.DocumentElement;
            EventLog = root["EventLog"].InnerText;
            EventFileName = root["EventFileName"].InnerText;
            Warning = root["Warning"].InnerText;
            ErrorCode = int.Parse(root["ErrorCode"].InnerText);
            ErrorText = root["ErrorText"].InnerText;
        }

        public static string Build(string eventLog, string eventFileName, string warning, int errorCode, string errorText)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("TaskResult");
            doc.AppendChild(root);
            root.AppendChild(doc.CreateElement("EventLog")).InnerText = eventLog;
            root.AppendChild(doc.CreateElement("EventFileName")).InnerText = eventFileName;
            root.AppendChild(doc.CreateElement("Warning")).InnerText = warning;
            root.AppendChild(doc.CreateElement("ErrorCode")).InnerText = errorCode.ToString();
            root.AppendChild(doc.CreateElement("ErrorText")).InnerText = errorText;
            return doc.OuterXml;
        }
    }
}
