using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Runtime.InteropServices;
using SCMLib.ServerAnalysis;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// One source of a server's snapshot: gives the records of its WMI classes (or of what it
    /// presents as such), leaving out what the omit store names and reporting errors to the handler.
    /// </summary>
    public abstract class ServerInfoProvider : IDisposable
    {
        protected ServerData serverData;
        protected ErrorHandler errorHandler;
        protected IOmitStore omitStore;

        protected ServerInfoProvider(ServerData serverData, ErrorHandler errorHandler, IOmitStore omitStore)
        {
            this.serverData = serverData;
            this.errorHandler = errorHandler;
            this.omitStore = omitStore;
        }

        public abstract void Init();

        /// <summary>
        /// Sets the audit the provider's objects need; nothing for most providers.
        /// </summary>
        public virtual void SetupAuditConfiguration()
        {
        }

        public virtual string NameSpace
        {
            get { return Win32_Class.Namespace; }
        }

        public abstract string[] WMIClassList { get; }

        public abstract IEnumerable<RecordBuilder> GetData();

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Whether the object (a class name or path) is to be left out.
        /// </summary>
        protected bool IsObjMatchToOmit(string objectName)
        {
            return omitStore != null && omitStore.IsObjMatch(objectName);
        }

        /// <summary>
        /// Whether the record (by its object path) is to be left out.
        /// </summary>
        protected bool IsObjMatchToOmit(RecordBuilder record)
        {
            if (record == null)
                return false;
            string text = record.ToString();
            if (text.StartsWith(":FAILED:"))
                text = text.Substring(":FAILED:".Length);
            int props = text.IndexOf('#');
            return IsObjMatchToOmit(props < 0 ? text : text.Substring(0, props));
        }

        /// <summary>
        /// The error code an exception carries (Win32, WMI or COM), 0 when it carries none.
        /// </summary>
        public static int GetVaildErrorCodeFromException(Exception ex)
        {
            if (ex == null)
                return 0;
            if (ex.Data.Contains("Err") && ex.Data["Err"] is int)
                return (int)ex.Data["Err"];
            Win32Exception w32 = ex as Win32Exception;
            if (w32 != null)
                return w32.NativeErrorCode;
            ManagementException me = ex as ManagementException;
            if (me != null)
                return (int)me.ErrorCode;
            ExternalException ee = ex as ExternalException;
            if (ee != null)
                return ee.ErrorCode;
            return ex.HResult;
        }
    }
}
