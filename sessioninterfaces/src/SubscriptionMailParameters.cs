/*
 * Holds a report subscription's mail parameters as plain auto-properties with no checks, so any of
 * them may be left null or empty when the interface is read.
 */
namespace sessioninterfaces
{
    /// <summary>
    /// Settable mail parameters of a report subscription.
    /// </summary>
    public class SubscriptionMailParameters : ISubscriptionMailParameters
    {
        public string ManagedObjectName { get; set; }
        public string SubscriptionFilePath { get; set; }
        public eSessionProvider Provider { get; set; }
        public string ProductName { get; set; }
        public string Sender { get; set; }
        public string Header { get; set; }
        public string Footer { get; set; }
    }
}
