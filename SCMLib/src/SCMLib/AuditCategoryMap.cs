/*
 * Serializable list of AuditState entries; the getter replaces a null list with an empty one, so
 * callers can always add.
 */
using System;
using System.Collections.Generic;

namespace SCMLib
{
	[Serializable]
	public class AuditCategoryMap
	{
		private List<AuditState> map = new List<AuditState>();

		public AuditCategoryMap()
		{
		}

		public List<AuditState> Map
		{
			get
			{
				if (this.map == null)
				{
					this.map = new List<AuditState>();
				}
				return map;
			}
			set
			{
				map = value;
			}
		}


	
	}
}
