/*
 * Mails an HTML report, with optional attachment files, to every admin address in the task info,
 * one message per address. SendMailToAdmins never stops on a failed address: the error goes into
 * the caller's error list and the loop goes on. SendMail sets up an SmtpClient from the task's
 * SMTP settings and sends through SmtpClient or, for implicit SSL, through System.Web.Mail. The
 * process-wide certificate callback is replaced during a send and restored afterwards. The
 * callback records policy errors in m_sslError, and the catch block reads that field to decide
 * whether to accept the certificate and resend.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Security;
using System.Net.Mail;
using System.Windows.Forms;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;

namespace SCMLib
{
    /// <summary>
    /// class CMailer - used for sending report by email to admins
    /// </summary>
    public class CMailer
    {
        private SCMLib.TaskInfo.Version2.CTaskInfo m_ti;
        private List<string> m_Attachments = new List<string>();
        private string m_HTMLReport;
        private SslPolicyErrors m_sslError;

        public CMailer( SCMLib.TaskInfo.Version2.CTaskInfo ti, string report )
        {
            m_ti = ti;
            m_HTMLReport = report;
        }


        public void AddAttachment( string path )
        {
            if( !string.IsNullOrEmpty( path ) )
            {
                m_Attachments.Add( path );
            }
        }

        public void RemoveAllAttacments()
        {
            m_Attachments.Clear();
        }

        /// <summary>
        /// Send an email to administrator
        /// </summary>
        /// <param name="errorList">List that receives the sending errors</param>
        /// <returns>Always true</returns>
        public bool SendMailToAdmins( List<ServerSessions.Error> errorList )
        {
            // In the full edition the subject carries the decoded profile name; any other edition
            // uses one fixed subject.
            string profileName = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal( m_ti.profileName );

            string mail_subject = string.Empty;
            if( Globals.Edition == EditionType.FullEdition )
            {
                mail_subject = string.Format( Properties.Resources.STR_MAIL_SUBJ_ADMIN, profileName );
            }
            else
            {
                mail_subject = Properties.Resources.STR_MAIL_FREE_SUBJ_ADMIN;
            }

            foreach( string addr in m_ti.lstAdminAddrs )
            {
                if( string.IsNullOrEmpty( addr ) )
                {
                    continue;
                }

                // A fresh message is built for each address because SendMail disposes the message
                // it is given, attachments included, after every send.
                MailMessage mtMessage = new MailMessage();
                mtMessage.Subject = mail_subject;
                mtMessage.IsBodyHtml = true;
                mtMessage.Body = m_HTMLReport;
                if( m_Attachments.Count != 0 )
                {
                    foreach( string file in m_Attachments )
                    {
                        mtMessage.Attachments.Add( new Attachment( file ) );
                    }
                }

                mtMessage.To.Clear();
                try
                {
                    mtMessage.To.Add( addr );
                    SendMail( m_ti, mtMessage );
                }
                catch( Exception e )
                {
                    Tracer.TraceFormatInfo( Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, addr, e );
                    // When no SMTP server is set the reason says the mail settings are missing;
                    // otherwise it names the address and the exception text with trailing periods
                    // and line breaks trimmed, so "Failure sending mail.\r\n" becomes "Failure
                    // sending mail".
                    string reason = string.IsNullOrEmpty( m_ti.SmtpServer ) ?
                                        Properties.Resources.STR_ERR_MAIL_INFO_WASNOT_SPEC :
                                        string.Format( Properties.Resources.STR_ERR_SEND_EMAIL_ERROR, addr, e.Message.TrimEnd( new char[] { '.', '\r', '\n' } ) );
                    errorList.Add( new SCMLib.ServerSessions.Error( SeverityLevel.Error, Environment.MachineName, reason ) );
                }
                finally
                {
                    mtMessage.Dispose();
                }
            }

            // The result is true whether or not any send worked; callers learn of failures only
            // through errorList.
            return true;
        }

        private void SendMail( SCMLib.TaskInfo.Version2.CTaskInfo ti, MailMessage message )
        {
            SmtpClient sc = new SmtpClient();
            // ServerCertificateValidationCallback is static and shared by the whole process, so
            // the old one is kept and put back in the finally block.
            System.Net.Security.RemoteCertificateValidationCallback previousCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;

            // With no server set, the SmtpClient keeps the host it took from the application's
            // configuration.
            if( !string.IsNullOrEmpty( ti.SmtpServer ) )
            {
                sc.Host = ti.SmtpServer;
            }
            sc.Port = ti.SmtpPort;
            if( ti.SmtpAuth && ti.SmtpUserName != null && ti.SmtpPass != null )
            {
                System.Net.NetworkCredential credentials = new System.Net.NetworkCredential();
                string[] parts = ti.SmtpUserName.Split( new char[] { '\\' } );
                if( parts.Length == 2 )
                {
                    credentials.Domain = parts[0];
                    credentials.UserName = parts[1];
                }
                else
                {
                    credentials.UserName = parts[0];
                }

                credentials.Password = ti.UnencryptedSmtpPass;
                sc.Credentials = credentials;
            }

            sc.EnableSsl = ti.SmtpUseSSL;
            if( sc.EnableSsl )
            {
                // The callback records the policy errors for the catch block below and accepts the
                // certificate only when there are none.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                delegate( object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors )
                {
                    m_sslError = sslPolicyErrors;
                    if( sslPolicyErrors == SslPolicyErrors.None )
                        return true;

                    return false;
                };
            }
            // The timeout is in milliseconds: 1000000 ms is 1000 seconds, about 16.7 minutes.
            sc.Timeout = 1000000;

            // Settings for correct readable of russian and english letters
            message.SubjectEncoding = System.Text.Encoding.UTF8;
            message.BodyEncoding = System.Text.Encoding.UTF8;
            message.From = new MailAddress( ti.SmtpUserFrom );

            try
            {
                // SmtpClient's EnableSsl performs STARTTLS on a plain connection, so implicit SSL
                // is sent through the System.Web.Mail path instead.
                if( ti.SmtpUseSSL && ti.UseSSLImplicit )
                {
                    SendMailSSLSystemWeb( ti, message );
                }
                else
                {
                    sc.Send( message );
                }
            }
            catch( Exception e )
            {
                // A resend is tried only when SSL was on and the callback saw a certificate
                // problem; any other failure is rethrown unchanged to SendMailToAdmins.
                if( sc.EnableSsl && m_sslError != SslPolicyErrors.None )
                {
                    Tracer.TraceFormatInfo( "SSL error {0}", e );
                    // For the resend every certificate is accepted; the finally block restores the
                    // previous callback.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = ApproveServerCertificate;

                    // With the registry value nonzero (the default is 1), a notice naming the SMTP
                    // host is written to ssl_error.html in the temp folder. It replaces the first
                    // attachment as that attachment's text plus the notice, or becomes the only
                    // attachment. The resend below runs either way.
                    if( ProceedOnSslError() != 0 )
                    {
                        if( message.Attachments.Count > 0 )
                        {
                            // The first attachment's stream is read from its current position to
                            // the end.
                            System.IO.StreamReader sr = new System.IO.StreamReader( message.Attachments[0].ContentStream );
                            string tmpFile = Funcs.Combine( System.IO.Path.GetTempPath(), "ssl_error.html" );
                            System.IO.StreamWriter sw = new System.IO.StreamWriter( tmpFile );
                            sw.Write( sr.ReadToEnd() );
                            sr.Close();
                            sw.WriteLine( string.Format( Properties.Resources.SMTP_SSL_CERT_ERROR, sc.Host ) );
                            sw.Close();
                            Attachment ma = new Attachment( tmpFile );
                            message.Attachments.RemoveAt( 0 );
                            message.Attachments.Insert( 0, ma );
                        }
                        else
                        {
                            string tmpFile = Funcs.Combine( System.IO.Path.GetTempPath(), "ssl_error.html" );
                            System.IO.StreamWriter sw = new System.IO.StreamWriter( tmpFile );
                            sw.WriteLine( string.Format( Properties.Resources.SMTP_SSL_CERT_ERROR, sc.Host ) );
                            sw.Close();
                            message.Attachments.Add( new Attachment( tmpFile ) );
                        }
                    }
                    // This resend always uses SmtpClient, even when the first attempt went through
                    // the implicit-SSL path.
                    sc.Send( message );
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = previousCallback;
                message.Dispose();
            }
        }

        private int ProceedOnSslError()
        {
            // The key lies under HKEY_LOCAL_MACHINE at the path Updater.GetKey builds; a missing
            // key or value counts as 1.
            string szKeyName = EllaVanLib.Updater.GetKey( @"Server\ServerData\Settings" );
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( szKeyName, true );
            if( key != null )
            {
                string szResult = "SmtpProceedOnSslError";
                int result = ( int )key.GetValue( szResult, 1 );
                key.Close();
                return result;
            }
            return 1;
        }

        /// <summary>
        /// Has the RemoteCertificateValidationCallback signature, so it can be installed as the
        /// process-wide callback for the retry.
        /// </summary>
        public static bool ApproveServerCertificate( object sender,
                                             System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                             System.Security.Cryptography.X509Certificates.X509Chain chain,
                                             SslPolicyErrors sslPolicyErrors )
        {
            // Approve the certificate explicitly.
            return true;
        }

        /// <summary>
        /// Rebuilds the message for System.Web.Mail. Attachments come from m_Attachments, not from
        /// the message, and recipients are joined with semicolons, such as "a@x;b@y;". The CDO
        /// configuration fields carry the server, port, SSL flag and send method 2 (send through
        /// the port), with authentication off unless SMTP authentication and credentials are set.
        /// </summary>
        private void SendMailSSLSystemWeb( SCMLib.TaskInfo.Version2.CTaskInfo ti, MailMessage message )
        {
            Tracer.TraceFormatInfo( "Start new send mail SSL", new object[0] );
            System.Web.Mail.MailMessage msg = new System.Web.Mail.MailMessage();
            foreach( string h in m_Attachments )
            {
                msg.Attachments.Add( new System.Web.Mail.MailAttachment( h ) );
            }
            foreach( MailAddress h in message.To )
            {
                msg.To += h.Address + ";";
            }
            msg.From = message.From.Address;
            msg.Subject = message.Subject;
            msg.Body = message.Body;
            msg.BodyEncoding = message.BodyEncoding;
            msg.BodyFormat = ( message.IsBodyHtml ? System.Web.Mail.MailFormat.Html : System.Web.Mail.MailFormat.Text );

            // Using 2 for sending authenticated email using cdoSendUsingPort
            int nCdoSendUsingPort = 2;

            msg.Fields.Add( "http://schemas.microsoft.com/cdo/configuration/smtpserver", ti.SmtpServer );
            msg.Fields.Add( "http://schemas.microsoft.com/cdo/configuration/smtpserverport", ti.SmtpPort );
            msg.Fields.Add( "http://schemas.microsoft.com/cdo/configuration/smtpusessl", ti.SmtpUseSSL );
            msg.Fields.Add( "http://schemas.microsoft.com/cdo/configuration/sendusing", nCdoSendUsingPort );
            msg.Fields.Add( "http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", 0 );
            if( ti.SmtpAuth && ti.SmtpUserName != null && ti.SmtpPass != null )
            {
                // Overwrites the authentication value added above instead of adding a second field
                // of the same name.
                msg.Fields[@"http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"] = 1;
                msg.Fields.Add( "http://schemas.microsoft.com/cdo/configuration/sendusername", ti.SmtpUserName );
                msg.Fields.Add( "http://schemas.microsoft.com/cdo/configuration/sendpassword", ti.UnencryptedSmtpPass );
            }
            try
            {
                System.Web.Mail.SmtpMail.Send( msg );
            }
            catch( Exception )
            {
                throw;
            }
            finally
            {
                msg.Attachments.Clear();
                msg = null;
            }
        }
    }
}
