/*
 * Remotable base whose null lease keeps remote instances alive indefinitely.
 */
using System;

namespace remotinghost
{
	public class ImmortalMarshalByRefObj:System.MarshalByRefObject
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
