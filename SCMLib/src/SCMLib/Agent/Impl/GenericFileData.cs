/*
 * Serializable holder for a collection of relative data paths.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Impl
{

	[Serializable]
	internal sealed class GenericFileData
	{
		private ICollection<String> relativeDataPaths = new List<String>();

		public GenericFileData() { }

		public GenericFileData(ICollection<String> paths)
		{
			this.relativeDataPaths = paths;
		}

		/// <summary>
		/// A null collection, set through the setter or constructor, is replaced by an empty list
		/// that is stored and returned.
		/// </summary>
		public ICollection<String> GetRelativeDataPaths()
		{
			if (relativeDataPaths != null)
			{
				return relativeDataPaths;
			}
			else
			{
				return (relativeDataPaths = new List<String>());
			}
		}

		public void SetRelativeDataPaths(ICollection<String> paths)
		{
			this.relativeDataPaths = paths;
		}
	}
}
