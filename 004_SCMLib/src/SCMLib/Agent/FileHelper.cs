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
			bool dummy = CopyFile(ConvertPath(from), ConvertPath(to), false);
		}

		public static void FileCopy(string from, string to, bool overwrite)
		{
			if (!CopyFile(ConvertPath(from), ConvertPath(to), !overwrite))
			{
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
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
