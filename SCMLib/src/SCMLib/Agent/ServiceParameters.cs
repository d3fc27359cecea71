using System;
using System.Collections.Generic;

namespace SCMLib.Agent
{
    /// <summary>SERVICE_* type codes of the service control manager, passed through unchanged.</summary>
    public enum ServiceType : int
    {
    }

    /// <summary>SERVICE_*_START codes, passed through unchanged.</summary>
    public enum StartType : int
    {
    }

    /// <summary>SERVICE_ERROR_* codes, passed through unchanged.</summary>
    public enum ErrorControl : int
    {
    }

    /// <summary>The information levels of QueryServiceConfig2 and ChangeServiceConfig2.</summary>
    public enum InfoLevel : int
    {
        /// <summary>SERVICE_CONFIG_FAILURE_ACTIONS.</summary>
        FailureActions = 2
    }

    /// <summary>The numeric settings of a service.</summary>
    public class ServiceParameters
    {
        public ServiceType ServiceType;
        public StartType StartType;
        public ErrorControl ErrorControl;
    }

    /// <summary>A service's full configuration; a null string leaves that setting unchanged when written.</summary>
    public class ServiceParameters2
    {
        public ServiceType ServiceType;
        public StartType StartType;
        public ErrorControl ErrorControl;
        public String BinaryPath;
        public String LoadOrderGroup;
        public List<String> Dependencies = new List<String>();
        public String AccountName;
        public String Password;
        public String DisplayName;
    }

    /// <summary>What a service does when it fails: the actions in order, the reset period in seconds.</summary>
    public class ServiceFailureActions
    {
        public uint dwResetPeriod;
        public String lpRebootMsg;
        public String lpCommand;
        public int cActions;
        public ScWrapper.ScAction[] lpsaActions;
    }
}
