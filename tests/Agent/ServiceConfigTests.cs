using System;
using System.Runtime.InteropServices;
using SCMLib.Agent;
using Xunit;

namespace Security.Tests.Agent
{
    /// <summary>
    /// The service-configuration wrapper: what it reads from a QueryServiceConfig buffer (built here
    /// in memory as advapi32 lays it out) and the handle check before a service is wrapped.
    /// </summary>
    public class ServiceConfigTests
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct QueryServiceConfigLayout
        {
            public int dwServiceType;
            public int dwStartType;
            public int dwErrorControl;
            public IntPtr lpBinaryPathName;
            public IntPtr lpLoadOrderGroup;
            public int dwTagId;
            public IntPtr lpDependencies;
            public IntPtr lpServiceStartName;
            public IntPtr lpDisplayName;
        }

        /// <summary>The structure, then each text after it in the same buffer; a null text stays a null pointer.</summary>
        private static ScWrapper.ServiceConfig Read(string binaryPath, string dependencies, string displayName)
        {
            IntPtr buffer = Marshal.AllocHGlobal(8192);
            try
            {
                int offset = Marshal.SizeOf(typeof(QueryServiceConfigLayout));
                Func<string, IntPtr> put = delegate(string text)
                {
                    if (text == null)
                        return IntPtr.Zero;
                    IntPtr at = new IntPtr(buffer.ToInt64() + offset);
                    char[] chars = (text + "\0").ToCharArray();
                    Marshal.Copy(chars, 0, at, chars.Length);
                    offset += chars.Length * 2;
                    return at;
                };
                QueryServiceConfigLayout layout = new QueryServiceConfigLayout();
                layout.dwServiceType = 0x10;
                layout.dwStartType = 3;
                layout.dwErrorControl = 1;
                layout.lpBinaryPathName = put(binaryPath);
                layout.lpLoadOrderGroup = put("");
                layout.lpDependencies = put(dependencies);
                layout.lpServiceStartName = put("LocalSystem");
                layout.lpDisplayName = put(displayName);
                Marshal.StructureToPtr(layout, buffer, false);
                ScWrapper.ServiceConfig config = ScWrapper.ServiceConfig.FromBuffer(buffer);
                // Freed memory must not matter: everything was copied out.
                Marshal.Copy(new byte[8192], 0, buffer, 8192);
                return config;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void DependencyListIsReadThroughItsClosingNull()
        {
            ScWrapper.ServiceConfig config = Read(@"C:\Agent\agent.exe", "RpcSs\0LanmanServer\0", "Agent");

            Assert.Equal("RpcSs\0LanmanServer\0\0", new string(config.lpDependencies));
            Assert.Equal(0x10, (int)config.dwServiceType);
            Assert.Equal(3, (int)config.dwStartType);
            Assert.Equal(1, (int)config.dwErrorControl);
            Assert.Equal(@"C:\Agent\agent.exe", config.lpBinaryPathName);
            Assert.Equal("", config.lpLoadOrderGroup);
            Assert.Equal("LocalSystem", config.lpServiceStartName);
            Assert.Equal("Agent", config.lpDisplayName);
        }

        [Fact]
        public void NoDependenciesIsOneNullWhetherEmptyOrNullPointer()
        {
            Assert.Equal("\0", new string(Read("a.exe", "", "A").lpDependencies));
            Assert.Equal("\0", new string(Read("a.exe", null, "A").lpDependencies));
        }

        [Fact]
        public void AnInvalidHandleIsNotWrapped()
        {
            ServiceHelper helper = new ServiceHelper("localhost");
            // Its finalizer would close the manager handle through advapi32, which is missing here.
            GC.SuppressFinalize(helper);
            using (SafeServiceHandle handle = new SafeServiceHandle(IntPtr.Zero, true))
                Assert.Throws<ArgumentException>(() => helper.OpenService(handle));
        }
    }
}
