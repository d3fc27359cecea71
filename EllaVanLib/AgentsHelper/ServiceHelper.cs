using System;
using System.ServiceProcess;

namespace EllaVanLib.AgentsHelper
{
    /// <summary>
    /// Looks one service of this computer up in the service control manager, by its service name or
    /// its display name.
    /// </summary>
    public class ServiceHelper
    {
        private readonly string serviceName;
        private readonly string displayName;

        public ServiceHelper(string serviceName, string displayName)
        {
            this.serviceName = serviceName;
            this.displayName = displayName;
        }

        private ServiceController Find()
        {
            foreach (ServiceController sc in ServiceController.GetServices())
            {
                if (string.Equals(sc.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(sc.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
                    return sc;
            }
            return null;
        }

        public bool IsServiceInstalled()
        {
            return Find() != null;
        }

        /// <summary>
        /// The current state of the service; throws when the service is not installed.
        /// </summary>
        public ServiceControllerStatus ServiceStatus
        {
            get
            {
                ServiceController sc = Find();
                if (sc == null)
                    throw new InvalidOperationException("Service " + serviceName + " is not installed.");
                return sc.Status;
            }
        }
    }
}
