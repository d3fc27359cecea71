namespace EllaVanLib
{
    /// <summary>
    /// The SMTP server a subscription mailer sends through (sessioninterfaces.ISubscriptionMailer).
    /// ISMTPSettings extends it with the settings, so a product's mail settings serve as the
    /// server (a member cannot share the interface's name, so the settings live there).
    /// </summary>
    public interface SmtpServer
    {
    }
}
