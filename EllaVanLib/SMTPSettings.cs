namespace EllaVanLib
{
    /// <summary>
    /// SMTP settings held as plain values.
    /// </summary>
    public class SMTPSettings : ISMTPSettings
    {
        public string SmtpServer { get; set; }
        public int SmtpPort { get; set; }
        public string SmtpUserFrom { get; set; }
        public bool SmtpAuth { get; set; }
        public bool SmtpUseSSL { get; set; }
        public bool UseSSLImplicit { get; set; }
        public string SmtpUserName { get; set; }
        public string SmtpPass { get; set; }
    }
}
