using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// A slightly higher level class built ontop of the advapi32.dll platform
    /// invokes to work with the new LSA policy methods.
    /// </summary>
    public class LsaPolicy : IDisposable
    {
        private string systemName;
        private PolicyObjectAccessRights desiredAccess;
        private bool getHandle;
        private bool disposed;
        private IntPtr handle;

        /// <summary>
        /// Public Constructor. The system name parameter is optional and can be
        /// left null if you wish to run this class against the local system.
        /// </summary>
        /// <param name="serverName">String.</param>
        /// <param name="desiredAccess">Enum PolicyObjectAccessRights.</param>
        public LsaPolicy(string serverName, PolicyObjectAccessRights desiredAccess)
        {
            this.systemName = serverName;
            this.desiredAccess = desiredAccess;
        }

        /// <summary>
        /// This is a lazy evaluator executed on demand
        /// </summary>
        private void GetHandleIfNotExists()
        {
            if (!getHandle)
            {
                this.handle = this.LsaOpenPolicy(this.systemName, this.desiredAccess);
                this.getHandle = true;
            }

        }

        /// <summary>
        /// This method will give you access to the underlying LSA policy handle. 
        /// You should be carefull not to call lsa methods directly outside of this
        /// class as the information returned will not be persisted/cached within
        /// this class for use in the other methods.
        /// </summary>
        /// <returns>IntPtr.</returns>
        public IntPtr DangerousGetHandle()
        {
            GetHandleIfNotExists();
            return this.handle;
        }

        /// <summary>
        /// This method wraps the platform invoke mechanism to call the
        /// LsaQueryInformationPolicy method on the policy handle of this object
        /// and returns the buffer holding the requested information.
        /// </summary>
        /// <param name="pic">POLICY_INFORMATION_CLASS</param>
        /// <returns>IntPtr</returns>
        public IntPtr GetLsaInfo(POLICY_INFORMATION_CLASS pic)
        {
            this.GetHandleIfNotExists();
            IntPtr handle;
            IntPtr info = IntPtr.Zero;
            uint ret = AdvApiWrapper.LsaQueryInformationPolicy(this.handle, pic, out info);
            int err = AdvApiWrapper.LsaNtStatusToWinError(ret);
            if (err != 0)
                throw new Win32Exception(err);

            handle = info;
            return handle;
        }

        /// <summary>
        /// This method wraps the platform invoke mechanism to call the LsaOpenPolicy
        /// method. It supports being called with a null parameter for the system name 
        /// for looking up locally, or a system name such as "\\remoteServerName" when
        /// specifying a particular server as the target for the method call.
        /// 
        /// When using the LsaOpenPolicy method, the caller must specify the access rights
        /// they require of the underlying LSA Policy Object. The parameter is of the 
        /// enum type PolicyObjectAccessRights and allows for bits to be combined to form
        /// the desired access parameter.
        /// </summary>
        /// <param name="systemName">String</param>
        /// <param name="desiredAccess">PolicyObjectAccessRights</param>
        /// <returns>IntPtr</returns>
        private IntPtr LsaOpenPolicy(string systemName, PolicyObjectAccessRights desiredAccess)
        {
            LSA_UNICODE_STRING systemNameLSA = new LSA_UNICODE_STRING();
            IntPtr allocMem = IntPtr.Zero;

            try
            {
                if (systemName != null)
                {
                    IntPtr systemNamePtr = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(systemName);
                    systemNameLSA.Buffer = systemNamePtr;
                    systemNameLSA.Length = (ushort)(systemName.Length * UnicodeEncoding.CharSize);
                    systemNameLSA.MaximumLength = (ushort)(systemNameLSA.Length + UnicodeEncoding.CharSize);
                    allocMem = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(systemNameLSA));
                    System.Runtime.InteropServices.Marshal.StructureToPtr(systemNameLSA, allocMem, false);
                }

                LSA_OBJECT_ATTRIBUTES atts = new LSA_OBJECT_ATTRIBUTES();
                IntPtr h = IntPtr.Zero;
                uint returnValue = AdvApiWrapper.LsaOpenPolicy(allocMem, ref atts, (uint)desiredAccess, ref h);
                int err = AdvApiWrapper.LsaNtStatusToWinError(returnValue);
                if (err != 0)
                    throw new Win32Exception(err);

                return h;
            }
            finally
            {
                if (allocMem != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(allocMem);                    
                    Marshal.FreeHGlobal(systemNameLSA.Buffer);
                }
            }

        }
        #region IDisposable implementation
        /// <summary>
        /// IDisposable Members
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called by both the implementations of the IDisposable interface Dispose 
        /// method and the Destructor on this class. It is common to include a call 
        /// to this dispose method from within the pattern to perform disposing and 
        /// finalizing of objects of this type.
        /// </summary>
        /// <param name="disposing">Boolean</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                try
                {
                    // call the native api to release the policy handle
                    AdvApiWrapper.LsaClose(this.handle);
                }
                catch { /* do nothing */ }
            }

            this.disposed = true;
        }

        /// <summary>
        /// Destructor for LSAPolicy object
        /// </summary>
        ~LsaPolicy()
        {
            Dispose(false);
        }
        #endregion
    }
}
