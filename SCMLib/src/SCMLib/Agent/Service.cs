/*
 * Wraps an open Windows service handle and reads or changes the service's configuration through
 * the ScWrapper service control calls. Service owns the SafeHandle it is given and disposes it on
 * Dispose; SafeServiceHandle closes the native handle with CloseServiceHandle. Full configuration
 * reads go through GetConfig into an 8192-byte native buffer. Optional settings such as failure
 * actions are marshalled into native memory for ChangeServiceConfig2 and read back through
 * QueryServiceConfig2. Failed configuration calls become a Win32Exception built from the last
 * Win32 error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SCMLib.Agent
{
    /// <summary>
    /// Zero and minus one count as invalid, and release calls CloseServiceHandle, so the SafeHandle
    /// machinery closes each native handle once.
    /// </summary>
    public class SafeServiceHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeServiceHandle(IntPtr handle, bool ownsHandle) : base(ownsHandle)
        {
            base.SetHandle(handle);
        }

        override protected Boolean ReleaseHandle()
        {
            return ScWrapper.CloseServiceHandle(base.handle);
        }
    }

    /// <summary>
    /// Disposing the Service disposes the SafeHandle it was given, so that handle must not have a
    /// second owner.
    /// </summary>
    public class Service : IDisposable
    {
        private System.Runtime.InteropServices.SafeHandle handle;
        private bool disposed = false;

        #region Constructor

        public Service(System.Runtime.InteropServices.SafeHandle handle)
        {
            this.handle = handle;
        }

        #endregion

        #region Public operations

        /// <summary>
        /// Read-modify-write: reads the full configuration, changes only the display name and
        /// writes all other fields back as they were read.
        /// </summary>
        public void SetDisplayName(String displayName)
        {
            ServiceParameters2 par = GetParamerters2();
            par.DisplayName = displayName;
            SetParameters2(par);
        }

        public void SetParameters(ServiceParameters sp)
        {
            // The null strings and IntPtr.Zero leave path, group, tag, dependencies, account,
            // password and display name unchanged, so only the three numeric settings change.
            if (!ScWrapper.ChangeServiceConfig(this.handle.DangerousGetHandle(), sp.ServiceType, sp.StartType, sp.ErrorControl,
                                                null, null, IntPtr.Zero, null, null, null, null))
            {
                int gle = Marshal.GetLastWin32Error();
                throw new Win32Exception(gle);
            }
        }
 
        public void SetParameters2(ServiceParameters2 sp)
        {
            // Dependencies are sent as a double-null-terminated list: for example, A and B become
            // A\0B\0\0. An empty list passes null, which leaves the existing dependencies
            // unchanged.
            StringBuilder dependencyString = new StringBuilder();
            char[] dependencyArray = null;
            if (sp.Dependencies.Count > 0)
            {
                foreach (String str in sp.Dependencies)
                {
                    dependencyString.Append(str);
                    dependencyString.Append('\0'); 
                }

                dependencyString.Append('\0'); 
                dependencyArray = dependencyString.ToString().ToCharArray();
            }

            if (!ScWrapper.ChangeServiceConfig(this.handle.DangerousGetHandle(), sp.ServiceType, sp.StartType, sp.ErrorControl,
                                               sp.BinaryPath, sp.LoadOrderGroup, IntPtr.Zero, dependencyArray,
                                                sp.AccountName, sp.Password, sp.DisplayName))
            {

                int gle = Marshal.GetLastWin32Error();
                throw new Win32Exception(gle);
            }
        }

        public void SetOptionalParameters<T>(InfoLevel il, T obj) where T : struct
        {
            SetOptionalParametersPrivate<T>(il, obj);
        }

        public ServiceParameters GetParamerters()
        {
            ServiceParameters toRet = new ServiceParameters();

            ScWrapper.ServiceConfig wmi = GetConfig();

            toRet.ServiceType = wmi.dwServiceType;
            toRet.StartType = wmi.dwStartType;
            toRet.ErrorControl = wmi.dwErrorControl;

            return toRet;
        }

        public ServiceParameters2 GetParamerters2()
        {
            ServiceParameters2 toRet = new ServiceParameters2();

            ScWrapper.ServiceConfig wmi = GetConfig();

            toRet.ServiceType = wmi.dwServiceType;
            toRet.StartType = wmi.dwStartType;
            toRet.ErrorControl = wmi.dwErrorControl;
            toRet.BinaryPath = wmi.lpBinaryPathName;
            toRet.LoadOrderGroup = wmi.lpLoadOrderGroup;

            // Drops the array's last character and splits the rest on null characters, so each
            // null-separated name becomes one entry; adjacent nulls produce empty entries.
            String dependencies = new String(wmi.lpDependencies, 0, wmi.lpDependencies.Length - 1);
            String myString = dependencies;

            Char[] delimiter = new Char[1];

            delimiter[0] = (Char)0;

            toRet.Dependencies = new List<string>(myString.Split(delimiter));
 
            toRet.AccountName = wmi.lpServiceStartName;
            toRet.DisplayName = wmi.lpDisplayName;

            return toRet;
        }

        private ScWrapper.ServiceConfig GetConfig()
        {
            ScWrapper.ServiceConfig toRet;
            // QueryServiceConfig is called once with a fixed 8192 bytes; a failure for any reason,
            // including a buffer too small for the configuration, becomes a Win32Exception.
            int bytesNeeded = 8192;
            IntPtr buffer = Marshal.AllocHGlobal(bytesNeeded);

            try
            {
                if (!ScWrapper.QueryServiceConfig(this.handle.DangerousGetHandle(), buffer, bytesNeeded, out bytesNeeded))
                {
                    int gle = Marshal.GetLastWin32Error();

                    throw new Win32Exception(gle); 
                }

                // Copied out before the finally frees the buffer, because the configuration's
                // strings are stored inside that same buffer.
                toRet = ScWrapper.ServiceConfig.FromBuffer(buffer);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }

            return toRet;
        }

        private void GetOptionalParameters(InfoLevel il, IntPtr buffer, int bufferSize)
        {
            if (!ScWrapper.QueryServiceConfig2(this.handle.DangerousGetHandle(), il, buffer, bufferSize, out bufferSize))
            {
                int gle = Marshal.GetLastWin32Error();
                throw new Win32Exception(gle);
            }
        }

        public void SetFailureActions(ServiceFailureActions sfa)
        {
            // The action array needs its own native block of cActions times the ScAction size, and
            // its pointer goes into the struct. That block must outlive the ChangeServiceConfig2
            // call, so it is freed only afterwards, in the finally.
            ScWrapper.ServiceFailureActions wmkfa = new ScWrapper.ServiceFailureActions();
            
            wmkfa.dwResetPeriod = sfa.dwResetPeriod;
            wmkfa.lpCommand = sfa.lpCommand;
            wmkfa.lpRebootMsg = sfa.lpRebootMsg;
            wmkfa.cActions = sfa.cActions;
            wmkfa.lpsaActions = Marshal.AllocHGlobal(wmkfa.cActions * Marshal.SizeOf(new ScWrapper.ScAction()));

            for (int i = 0; i < Math.Min(sfa.lpsaActions.Length, wmkfa.cActions); i++)
            {
                // Element i goes at the block start plus i times the ScAction size; with an 8-byte
                // ScAction, element 2 starts at offset 16.
                Marshal.StructureToPtr(sfa.lpsaActions[i], new IntPtr((long)wmkfa.lpsaActions + Marshal.SizeOf(new ScWrapper.ScAction()) * i), false);                
            }

            try
            {
                SetOptionalParametersPrivate<ScWrapper.ServiceFailureActions>(InfoLevel.FailureActions, wmkfa);
            }
            finally 
            {
                Marshal.FreeHGlobal(wmkfa.lpsaActions); 
            }
        }

        public ServiceFailureActions GetFailureActions()
        {
            // The native struct and the actions it points to are written into this one buffer, so
            // every action must be read out before the finally frees it.
            int bufferSize = 8192;
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            ScWrapper.ServiceFailureActions wmkfa;

            try
            {
                GetOptionalParameters(InfoLevel.FailureActions, buffer, bufferSize);
                wmkfa = (ScWrapper.ServiceFailureActions)Marshal.PtrToStructure(buffer, typeof(ScWrapper.ServiceFailureActions));

                // fill the output ServiceFailureActions with data
                ServiceFailureActions toRet = new ServiceFailureActions();
                toRet.dwResetPeriod = wmkfa.dwResetPeriod;
                toRet.lpCommand = wmkfa.lpCommand;
                toRet.lpRebootMsg = wmkfa.lpRebootMsg;
                toRet.cActions = wmkfa.cActions;
                // Math.Max keeps a negative count from making the allocation throw; with zero or
                // fewer actions the array is empty and the loop is skipped.
                toRet.lpsaActions = new ScWrapper.ScAction[Math.Max(wmkfa.cActions, 0)];

                for (int i = 0; i < wmkfa.cActions; i++)
                {
                    toRet.lpsaActions[i] = (ScWrapper.ScAction)Marshal.PtrToStructure( // copy data from memory into managed objects
                        new IntPtr((long)wmkfa.lpsaActions + Marshal.SizeOf(new ScWrapper.ScAction()) * i), typeof(ScWrapper.ScAction));
                }
                return toRet;
            }
            finally 
            { 
                Marshal.FreeHGlobal(buffer); 
            }
        }

        /// <summary>
        /// Writes obj into a fixed 8192-byte native buffer for ChangeServiceConfig2, so T must
        /// marshal to no more than that; the buffer is freed even when the call fails.
        /// </summary>
        private void SetOptionalParametersPrivate<T>(InfoLevel il, T obj) where T : struct
        {
            int bufferSize = 8192;
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            Marshal.StructureToPtr(obj, buffer, false);

            try
            {
                if (!ScWrapper.ChangeServiceConfig2(this.handle.DangerousGetHandle(), il, buffer))
                {
                    int gle = Marshal.GetLastWin32Error();

                    throw new Win32Exception(gle); 
                }
            }
            finally 
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(buffer, typeof(T));
                    Marshal.FreeHGlobal(buffer); 
                }
            }
        }

        /// <summary>
        /// Marks the service for deletion through the native call; the handle stays owned by this
        /// object until Dispose closes it.
        /// </summary>
        public void DeleteService()
        {
            if (!ScWrapper.DeleteService(this.handle.DangerousGetHandle()))
            {
                int gle = Marshal.GetLastWin32Error();
                throw new Win32Exception(gle);
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path disposes the handle; from the finalizer, the SafeHandle
        /// is left to its own finalization. The flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.handle.Dispose();
                }
            }
            disposed = true;
        }

        ~Service()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
