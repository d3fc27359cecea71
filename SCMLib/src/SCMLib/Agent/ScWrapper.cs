using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SCMLib.Agent
{
    /// <summary>
    /// The service control manager's calls in advapi32 (Unicode entry points) and the structures
    /// they read and write.
    /// </summary>
    public static class ScWrapper
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, int desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, uint desiredAccess,
            ServiceType serviceType, StartType startType, ErrorControl errorControl, string binaryPathName,
            string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr scManager, string serviceName, int desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseServiceHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteService(IntPtr service);

        /// <summary>
        /// The dependencies go as a double-null-terminated list of wide characters; null leaves
        /// them unchanged, as null strings leave the other settings.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig(IntPtr service, ServiceType serviceType, StartType startType,
            ErrorControl errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId,
            [MarshalAs(UnmanagedType.LPArray)] char[] dependencies, string serviceStartName, string password, string displayName);

        /// <summary>Fills the buffer with a QUERY_SERVICE_CONFIG followed by the strings it points to.</summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryServiceConfig(IntPtr service, IntPtr serviceConfig, int bufferSize, out int bytesNeeded);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryServiceConfig2(IntPtr service, InfoLevel infoLevel, IntPtr buffer, int bufferSize, out int bytesNeeded);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig2(IntPtr service, InfoLevel infoLevel, IntPtr info);

        /// <summary>
        /// A service's configuration copied out of QueryServiceConfig's buffer: the strings read from
        /// the pointers there, the dependency list as its characters.
        /// </summary>
        public class ServiceConfig
        {
            public ServiceType dwServiceType;
            public StartType dwStartType;
            public ErrorControl dwErrorControl;
            public string lpBinaryPathName;
            public string lpLoadOrderGroup;
            public int dwTagId;
            /// <summary>
            /// The double-null-terminated list as stored, through its closing null: A and B are
            /// A\0B\0\0; no dependencies (a null pointer or an empty list) is a single \0.
            /// </summary>
            public char[] lpDependencies;
            public string lpServiceStartName;
            public string lpDisplayName;

            /// <summary>QUERY_SERVICE_CONFIGW as it lies at the start of the buffer.</summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct Native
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

            /// <summary>Reads everything while the buffer is alive, so the buffer may be freed afterwards.</summary>
            public static ServiceConfig FromBuffer(IntPtr buffer)
            {
                Native native = (Native)Marshal.PtrToStructure(buffer, typeof(Native));
                ServiceConfig config = new ServiceConfig();
                config.dwServiceType = (ServiceType)native.dwServiceType;
                config.dwStartType = (StartType)native.dwStartType;
                config.dwErrorControl = (ErrorControl)native.dwErrorControl;
                config.lpBinaryPathName = Marshal.PtrToStringUni(native.lpBinaryPathName);
                config.lpLoadOrderGroup = Marshal.PtrToStringUni(native.lpLoadOrderGroup);
                config.dwTagId = native.dwTagId;
                config.lpDependencies = ReadDependencies(native.lpDependencies);
                config.lpServiceStartName = Marshal.PtrToStringUni(native.lpServiceStartName);
                config.lpDisplayName = Marshal.PtrToStringUni(native.lpDisplayName);
                return config;
            }

            private static char[] ReadDependencies(IntPtr list)
            {
                List<char> chars = new List<char>();
                if (list == IntPtr.Zero)
                {
                    chars.Add('\0');
                    return chars.ToArray();
                }
                // The list ends at a null that begins it or follows another null.
                for (int offset = 0; ; offset += 2)
                {
                    char c = (char)Marshal.ReadInt16(list, offset);
                    chars.Add(c);
                    if (c == '\0' && (chars.Count == 1 || chars[chars.Count - 2] == '\0'))
                        return chars.ToArray();
                }
            }
        }

        /// <summary>SERVICE_FAILURE_ACTIONSW; lpsaActions points to cActions ScAction entries.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ServiceFailureActions
        {
            public uint dwResetPeriod;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpRebootMsg;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpCommand;
            public int cActions;
            public IntPtr lpsaActions;
        }

        /// <summary>SC_ACTION: the action type (SC_ACTION_TYPE) and its delay in milliseconds.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ScAction
        {
            public int Type;
            public uint Delay;
        }
    }
}
