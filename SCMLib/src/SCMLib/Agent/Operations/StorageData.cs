/*
 * Serializable description of stored data: a Guid that names its folder under the persistent data
 * path, plus paths relative to that folder.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Operations
{
	[Serializable]
	public class StorageData
	{
		private Guid storageId;
		private ICollection<String> relativeDataPaths = new List<String>();
		
		public StorageData()
		{
			return;
		}

		public StorageData(Guid storageId, String relativeDataPath)
		{
			this.storageId = storageId;
			RelativeDataPaths.Add(relativeDataPath);
		}

		public StorageData(Guid storageId, ICollection<String> relativeDataPaths)
		{
			this.storageId = storageId;
			// Keeps a reference to the caller's collection, so later changes to it show up here.
			this.relativeDataPaths = relativeDataPaths;
		}
		
		public Guid StorageId
		{
			get
			{
				return storageId;
			}
			set
			{
				storageId = value;
			}
		}
		public ICollection<String> RelativeDataPaths
		{
			get
			{
				// Replaces a null collection with an empty list on read, so the single-path
				// constructor and callers can always Add.
				if (this.relativeDataPaths == null)
				{
					this.relativeDataPaths = new List<string>();
				}
				return relativeDataPaths;
			}
			set
			{
				relativeDataPaths = value;
			}
		}
	}
}
