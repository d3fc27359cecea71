/*
 * Gives callers a proxy to a RemoteActivator served by a separate remotinghost process over .NET
 * Remoting on TCP, through which objects are created and static methods are invoked in that
 * process. The constructor starts or adopts the host and then registers the client type, and
 * Dispose kills the host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using remotinghost;

namespace SCMLib.DataCollecting {
    public class RemotedActivator : IDisposable {
        Process remoteHost;
        RemoteActivator activator;

        public RemotedActivator() {
            this.StartRemoteHost ();
        }

        private void StartRemoteHost() {
            Process[] processesByName = Process.GetProcessesByName ( "remotinghost" );
            this.remoteHost = (Process) null;
            // With no host running, remotinghost.exe is started and its first line of standard
            // output is read, which blocks until the host writes that line, so the endpoint is not
            // contacted before then.
            if ( processesByName.Length == 0 ) {
                ProcessStartInfo processStartInfo = new ProcessStartInfo ();
                processStartInfo.FileName = Path.ChangeExtension ( "remotinghost", "exe" );
                processStartInfo.UseShellExecute = false;
                processStartInfo.RedirectStandardOutput = true;
                this.remoteHost = Process.Start ( processStartInfo );
                this.remoteHost.StandardOutput.ReadLine ();
            } else
                this.remoteHost = processesByName[0];
            // Registration is per application domain, so it is skipped when an earlier instance
            // already mapped the type to the endpoint on port 18550.
            if ( RemotingConfiguration.IsWellKnownClientType ( typeof ( RemoteActivator ) ) == null )
                RemotingConfiguration.RegisterWellKnownClientType ( typeof ( RemoteActivator ), "tcp://localhost:18550/RemoteActivator.rem" );
            this.activator = new RemoteActivator ();
        }

        public T CreateInstance<T> ( params object[] args ) where T : class {
            // Returns null when the remote object is not of type T, because of the as cast.
            return this.activator.Activate ( typeof ( T ), args ) as T;
        }

        public object StaticInvoke ( Type type, string method, params object[] args ) {
            return this.activator.StaticInvoke ( type, method, args );
        }

        protected virtual void Dispose ( bool IsDisposing ) {
            if ( this.remoteHost == null )
                return;
            // The host is killed even when it was found already running rather than started here.
            if ( !this.remoteHost.HasExited ) {
                this.remoteHost.Kill ();
                this.remoteHost.WaitForExit ();
            }
            if ( !IsDisposing )
                return;
            this.remoteHost.Dispose ();
            GC.SuppressFinalize ( (object) this );
        }

        public void Dispose () {
            this.Dispose ( true );
        }
    }
}
