/*
 * Opens the service control manager on the named server lazily, on the first create or open call,
 * and keeps that one handle for the helper's lifetime, closing it on Dispose or finalization.
 * Service handles it creates or opens are wrapped in SafeServiceHandle and returned as Service
 * objects, which the caller owns and must dispose separately.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SCMLib.Agent
{
    public class ServiceHelper : IDisposable
    {
        /// <summary>
        /// Win32 error codes that callers can compare with the NativeErrorCode of the
        /// Win32Exception thrown by CreateService.
        /// </summary>
        public const int ErrorServiceExists = 1073;
        public const int ErrorDuplicateServiceName = 1078;

        private String serverName;
        private bool disposed = false;
        private IntPtr handle = IntPtr.Zero;

        public ServiceHelper(String serverName)
        {
            this.serverName = serverName;
        }

        public Service CreateService(String serviceName, ServiceType serviceType, StartType startType, ErrorControl errorControl, String binaryPath)
        {
            OpenScManager();

            IntPtr svcHandle = ScWrapper.CreateService(handle, serviceName, null, 0xC0000010, serviceType,
                startType, errorControl, binaryPath, null, IntPtr.Zero, null, null, null);
            if (svcHandle == IntPtr.Zero)
            {
                int gle = Marshal.GetLastWin32Error();
                throw new Win32Exception(gle);
            }
            // The true argument makes the SafeServiceHandle own the native handle and close it on
            // release.
            return new Service(new SafeServiceHandle(svcHandle, true));
        }

        public Service OpenService(String serviceName, Win32Unicode.ACCESS_MASK desiredAccess)
        {
            OpenScManager();

            IntPtr svcHandle = ScWrapper.OpenService(handle, serviceName, (int)desiredAccess);
            if (svcHandle == IntPtr.Zero)
            {
                int gle = Marshal.GetLastWin32Error();
                throw new Win32Exception(gle);
            }
            return new Service(new SafeServiceHandle(svcHandle, true));
        }

        public Service OpenService(SafeServiceHandle handle)
        {
            // Rejects zero or minus-one handles up front, so a Service never wraps one.
            if (handle.IsInvalid)
                throw new ArgumentException("Invalid safe handle");
            return new Service(handle);
        }

        private void OpenScManager()
        {
            // Reuses an existing manager handle; only the first call opens it, and a failed open
            // leaves handle at zero, so the next call tries again.
            if (handle == IntPtr.Zero)
            {
                handle = ScWrapper.OpenSCManager(serverName, "ServicesActive", 0x40000000); // Generic Write Access
                if (handle == IntPtr.Zero)
                {
                    int gle = Marshal.GetLastWin32Error();
                    throw new Win32Exception(gle);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                ScWrapper.CloseServiceHandle(handle);
            }
            disposed = true;
        }

        ~ServiceHelper()
        {
            this.Dispose(false);
        }

        #endregion

    }
}
