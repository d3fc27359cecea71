using System;
using System.Runtime.InteropServices;

namespace SCMLib.Agent
{
	public class FileHelper
	{
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool CopyFile(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool MoveFile(string lpExistingFileName, string lpNewFileName);

		public const string PREFIX_UNC = @"\\";
		public const string LP_PREFIX_LOCAL = @"\\?\";
		public const string LP_PREFIX_UNC = @"\\?\UNC\";

        public static void Move(string from, string to)
        {
            if (!MoveFile(ConvertPath(from), ConvertPath(to)))
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
        }

		public static void FileCopy(string from, string to)
		{
			bool dummy = Copy(from, to, false);
		}

		public static void FileCopy(string from, string to, bool overwrite)
		{
			if (!Copy(from, to, !overwrite))
			{
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
			}
		}

		/// <summary>
		/// Copies through kernel32's CopyFile with long paths; where the host has no kernel32
		/// (Mono off Windows), the runtime's own file copy does it and throws on failure.
		/// </summary>
		private static bool Copy(string from, string to, bool failIfExists)
		{
			try
			{
				return CopyFile(ConvertPath(from), ConvertPath(to), failIfExists);
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				System.IO.File.Copy(from, to, !failIfExists);
				return true;
			}
		}

		/// <summary>
		/// Takes path and transforms it to the long path format (local or UNC)
		/// </summary>
		/// <param name="path">existing fully qualified path</param>
		/// <returns>converted path</returns>
        private static string ConvertPath(string path)
        {
            if (path.StartsWith(LP_PREFIX_UNC) || path.StartsWith(LP_PREFIX_LOCAL))
            {
                return path;
            }

            if (path.StartsWith(PREFIX_UNC))
            {
                return path.Replace(PREFIX_UNC, LP_PREFIX_UNC);
            }
            
            return LP_PREFIX_LOCAL + path;
        }
	}
}
