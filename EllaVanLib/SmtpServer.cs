namespace EllaVanLib
{
    /// <summary>
    /// The SMTP server a subscription mailer sends through (sessioninterfaces.ISubscriptionMailer);
    /// no caller reads any of its settings yet.
    /// </summary>
    public class SmtpServer
    {
    }
}
