using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Windows.Forms;

namespace EllaVanLib
{
    /// <summary>
    /// Checks the mail settings of a product by sending a test message through its SMTP server.
    /// </summary>
    public static class VerifyMail
    {
        /// <summary>
        /// Sends a test message to each address (separated by ';' or ',') from the SMTP user and tells
        /// the user whether it went; true when it was sent to all of them.
        /// </summary>
        public static bool MailVerify(string emailTo, string smtpServer, string port, string smtpUser, string productCode)
        {
            string error = null;
            try
            {
                SmtpClient smtp = new SmtpClient(smtpServer, Int32.Parse(port));
                string from = smtpUser.Contains("@") ? smtpUser : smtpUser + "@" + smtpServer;
                foreach (string address in emailTo.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    using (MailMessage message = new MailMessage(from, address.Trim()))
                    {
                        message.Subject = productCode + ": test message";
                        message.Body = "This test message was sent by " + productCode + " to check its mail settings.";
                        smtp.Send(message);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message + (ex.InnerException != null ? " " + ex.InnerException.Message : string.Empty);
                Trace.TraceWarning("Test message not sent: " + error);
            }

            if (error == null)
                MessageBox.Show("The test message was sent to " + emailTo + ".", productCode, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("The test message could not be sent: " + error, productCode, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return error == null;
        }
    }
}
