/*
 * Serializable record of one snapshot file: its name, a format number such as V0 or V1, and a
 * count.
 */
using System;

namespace SCMLib.ServerSessions
{
	[Serializable]
	public class SystemSnapshotFile
	{
		public const int V0 = 0;
		public const int V1 = 1;

		private int fileType;
		private string fileName;
		/// <summary>
		/// Count stays -1 unless the three-argument constructor or the setter supplies a value.
		/// </summary>
		private int count = -1;

		public SystemSnapshotFile()
		{
		}

		public SystemSnapshotFile(string fileName, int type)
		{
			this.fileName = fileName;
			fileType = type;
		}

		public SystemSnapshotFile(string fileName, int type, int count)
		{
			this.fileName = fileName;
			fileType = type;
			this.count = count;
		}

		public int FileType
		{
			get { return fileType; }
			set { fileType = value; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public int Count
		{
			get { return count; }
			set { count = value; }
		}
	}
}
