// Stand-in for Subscription.dll, the outside assembly that mails report subscriptions
// (sessioninterfaces.ISubscriptionMailer, created by SubscriptionUtils from the core folder as
// Subscription.SubscriptionMailer). Built as Subscription.dll by Subscription/Subscription.csproj,
// since it implements an interface of sessioninterfaces, which itself references stubs.
//
// The subscription file (mailParameters.SubscriptionFilePath) lists the subscribers:
//   <Subscription><Recipient>address</Recipient>...</Subscription>
// Each recipient gets one HTML mail (the parameters' Header and Footer) through the SMTP server;
// every recipient that cannot be mailed, or a missing subscription file, gives a warning.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Xml;
using EllaVanLib;
using sessioninterfaces;

namespace Subscription
{
    public class SubscriptionMailer : MarshalByRefObject, ISubscriptionMailer
    {
        public void SendSrsReports(SmtpServer serverParams, ISubscriptionMailParameters mailParameters, out string[] warnings)
        {
            List<string> problems = new List<string>();
            ISMTPSettings smtp = serverParams as ISMTPSettings;
            if (smtp == null)
                throw new ArgumentException("The SMTP server gives no settings.", "serverParams");

            List<string> recipients = new List<string>();
            if (!File.Exists(mailParameters.SubscriptionFilePath))
            {
                problems.Add(string.Format("Subscription file {0} not found.", mailParameters.SubscriptionFilePath));
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(mailParameters.SubscriptionFilePath);
                foreach (XmlNode node in doc.SelectNodes("/Subscription/Recipient"))
                {
                    if (node.InnerText.Trim().Length > 0)
                        recipients.Add(node.InnerText.Trim());
                }
            }

            foreach (string recipient in recipients)
            {
                try
                {
                    using (MailMessage message = new MailMessage())
                    using (SmtpClient client = new SmtpClient(smtp.SmtpServer, smtp.SmtpPort))
                    {
                        message.From = new MailAddress(string.IsNullOrEmpty(mailParameters.Sender) ? smtp.SmtpUserFrom : mailParameters.Sender);
                        message.To.Add(recipient);
                        message.Subject = string.Format("{0}: {1}", mailParameters.ProductName, mailParameters.ManagedObjectName);
                        message.IsBodyHtml = true;
                        message.BodyEncoding = System.Text.Encoding.UTF8;
                        message.Body = "<HTML><BODY>" + mailParameters.Header + mailParameters.Footer + "</BODY></HTML>";
                        client.EnableSsl = smtp.SmtpUseSSL;
                        if (smtp.SmtpAuth && smtp.SmtpUserName != null)
                            client.Credentials = new NetworkCredential(smtp.SmtpUserName, smtp.SmtpPass);
                        client.Send(message);
                    }
                }
                catch (Exception e)
                {
                    problems.Add(string.Format("{0}: {1}", recipient, e.Message));
                }
            }
            warnings = problems.ToArray();
        }
    }
}
