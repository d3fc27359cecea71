/*
 * Opens the LocalMachine and Users registry hives of the target server, either on this machine or
 * over the network, and hands them to derived collectors through the HKLM and Users properties.
 * Init must run before either property is read, since both stay null until then, and Dispose
 * releases whichever hive keys were actually opened.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.ServiceProcess;
using Microsoft.Win32;
using SCMLib.Properties;
using WinAPIWrapper;
using SCMLib.ServerAnalysis;

namespace SCMLib.DataCollecting {
    public abstract class RemoteRegistryCollectorProvider : ServerInfoProvider {
        /// <summary>
        /// Passed to every hive key opened in Init, so a derived class sets it before calling Init.
        /// </summary>
        protected bool useBackupPrivilege;
        /// <summary>
        /// Chooses between the local and the remote branch in Init, and is read through
        /// IsServerLocalhost.
        /// </summary>
        protected bool isLocal;
        private WinAPIRegistryKey hklm;
        private WinAPIRegistryKey users;

        protected RemoteRegistryCollectorProvider ( ServerData serverData, ErrorHandler errorHandler, IOmitStore omitStore )
            : base ( serverData, errorHandler, omitStore ) {
        }

        public override void Dispose () {
            this.Dispose ( true );
        }

        ~RemoteRegistryCollectorProvider () {
            this.Dispose ( false );
        }

        protected virtual void Dispose ( bool isDisposing ) {
            if ( isDisposing ) {
                // Either key can still be null if Init never ran or failed part way, for example
                // when HKLM opened but opening Users threw.
                if ( this.HKLM != null )
                    this.HKLM.Dispose ();
                if ( this.Users != null )
                    this.Users.Dispose ();
                GC.SuppressFinalize ( (object) this );
            }
        }

        public override void Init () {
            if ( this.IsServerLocalhost ) {
                this.hklm = new WinAPIRegistryKey ( RegistryHive.LocalMachine, this.useBackupPrivilege );
                this.users = new WinAPIRegistryKey ( RegistryHive.Users, this.useBackupPrivilege );
            } else {
                try {
                    this.hklm = WinAPIRegistryKey.OpenRemoteBaseKey ( RegistryHive.LocalMachine, this.serverData.ServerName, this.useBackupPrivilege );
                    this.users = WinAPIRegistryKey.OpenRemoteBaseKey ( RegistryHive.Users, this.serverData.ServerName, this.useBackupPrivilege );
                } catch ( Win32Exception ) {
                    // A failed remote open is checked against the RemoteRegistry service on the
                    // server: if that service is not running, the caller gets the resource message
                    // instead of the raw Win32 error.
                    using ( ServiceController remoteRegistry = new ServiceController ( "RemoteRegistry", this.serverData.ServerName ) ) {
                        if ( remoteRegistry.Status != ServiceControllerStatus.Running )
                            throw new Exception ( Resources.ErrRemoteRegistryService );
                    }
                    // The service is running, so the original Win32Exception is rethrown with its
                    // stack intact.
                    throw ;
                }
            }
        }

        protected WinAPIRegistryKey Users {
            get {
                return this.users;
            }
        }

        protected WinAPIRegistryKey HKLM {
            get {
                return this.hklm;
            }
        }

        protected bool IsServerLocalhost {
            get {
                return this.isLocal;
            }
        }
    }
}
