using System;
using System.Reflection;

namespace remotinghost
{
	/// <summary>
	/// Served by remotinghost.exe: creates objects and calls static methods in the host process
	/// (which holds the privileges the caller lacks) and hands them back by reference.
	/// </summary>
	public class RemoteActivator : ImmortalMarshalByRefObj
	{
		public object Activate(Type type, object[] args)
		{
			return Activator.CreateInstance(type, args);
		}

		public object StaticInvoke(Type type, string method, object[] args)
		{
			return type.InvokeMember(method, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, args);
		}
	}
}
