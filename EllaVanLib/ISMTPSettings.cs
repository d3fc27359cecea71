namespace EllaVanLib
{
    /// <summary>
    /// The SMTP server a product mails its reports through.
    /// </summary>
    public interface ISMTPSettings : SmtpServer
    {
        string SmtpServer { get; set; }
        int SmtpPort { get; set; }
        string SmtpUserFrom { get; set; }
        bool SmtpAuth { get; set; }
        bool SmtpUseSSL { get; set; }
        bool UseSSLImplicit { get; set; }
        string SmtpUserName { get; set; }
        string SmtpPass { get; set; }
    }
}
