using System;

namespace sessioninterfaces
{
	/// <summary>
	/// Subscription assembly properties
	/// </summary>
	public static class SubscriptionAssemblyInfo
	{
		/// <summary>
		/// Assembly name
		/// </summary>
		public static string AssemblyName { get { return "Subscription.dll"; } }

		/// <summary>
		/// Assembly mail type name
		/// </summary>
		public static string SubscriptionMailerType { get { return String.Format("{1}.{0}", "SubscriptionMailer", "Subscription"); } }
	}
}
