/*
 * Builds an HTML notification and sends a separate copy to each administrator address in the task
 * info, through the SMTP server and port that the same task info names. The constructor takes the
 * task info and a prepared body. The attachment path and subject suffix setters must be called
 * before SendToAdmins to have any effect. SendToAdmins builds one message per address and hands it
 * to _SendEmail, which sets encodings and the sender, sends the message and then disposes it.
 * Failures are caught per address, so one bad recipient does not stop the rest.
 */
using System;
#region Using directives

using System.Net;
using System.Net.Mail;
#endregion
using System.Collections;
using System.Text.RegularExpressions;

using System.Text;

using System.Diagnostics;

/// <summary>
/// Инструментарий отправки почты
/// </summary>
public sealed class AdminMailer
{
	private SCMLib.CTaskInfo taskInfo;
	/// <summary>
	/// Body passed to the constructor; when it is empty, SendToAdmins assembles a default error
	/// body instead.
	/// </summary>
	private string body;
	private string heading;
	private string attachmentPath = String.Empty;
	private string subjectSuffix = String.Empty;

	/// <summary>
	/// Error text for the address tried most recently; it is reset before each address, so after
	/// the loop it describes only the last one.
	/// </summary>
	public string LastError = String.Empty;

	public string GetAttachmentPath()
	{
		return attachmentPath;
	}

	public void SetAttachmentPath(string value)
	{
		attachmentPath = value;
	}

	public string GetHeading()
	{
		return heading;
	}

	public void SetHeading(string value)
	{
		heading = value;
	}

	public string GetSubjectSuffix()
	{
		return subjectSuffix;
	}

	public void SetSubjectSuffix(string value)
	{
		subjectSuffix = value;
	}

	public AdminMailer(SCMLib.CTaskInfo scmAni, string bodyMergedPages)
	{
		taskInfo = scmAni;
		body = bodyMergedPages;
	}

	/// <summary>
	/// отправка сообщения от анализатора
	/// </summary>
	/// <returns></returns>
	public bool SendToAdmins()
	{
		// Starts true and becomes false once any address fails; later successes do not set it
		// back.
		bool successСode = true;  
		foreach ( String adminAddr in taskInfo.lstAdminAddrs) 
		{
			// A fresh message is needed for every address because _SendEmail disposes the message
			// after sending it.
			MailMessage message1 = new MailMessage(); 
			message1.Subject = MessageStrings.ke() + GetSubjectSuffix();
			message1.IsBodyHtml = true; 

			if ( body.Length > 0 ) 
				message1.Body = body; // ​ если тело уже создано, то используем его 
			else
			{ 
				message1.Body = MessageStrings.kx();
				// The default body formats an empty first argument and the static error string
				// from CTaskInfo, then adds the server name from AD_Utils.
				message1.Body += string.Format( MessageStrings.jq(), string.Empty, SCMLib.CTaskInfo.strError) + StringResolver.ResolveString(-1268140299);
				message1.Body += string.Format(MessageStrings.jn(), EllaVanLib.AD_Utils.GetServer());
				message1.Body += MessageStrings.kw();
			} 

			// A new Attachment is made from the path for every message, so each recipient's copy
			// carries its own attachment object.
			if (!String.IsNullOrEmpty(GetAttachmentPath()))
			{
				Attachment attachFile = new Attachment(GetAttachmentPath());
				message1.Attachments.Add(attachFile);
			}

			LastError = String.Empty;
			message1.To.Clear();

			try
			{
				message1.To.Add(adminAddr);
				_SendEmail(taskInfo, message1);
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				successСode = false; 

				LastError = ex.Message + (ex.InnerException != null ? ex.InnerException.Message : String.Empty);

				Trace.TraceInformation(String.Format(MessageStrings.ln(), adminAddr, LastError), StringResolver.ResolveString(-1268150268));

				EllaVanLib.CEventLog.GetInstance().LogEvent(StringResolver.ResolveString(-1268150268), String.Format(MessageStrings.ln(), adminAddr, LastError));
			}
			catch (Exception e)
			{
				successСode = false; 

				LastError = e.Message + (e.InnerException != null ? e.InnerException.Message : String.Empty);

				Trace.TraceInformation(String.Format(MessageStrings.ln(), adminAddr, LastError), StringResolver.ResolveString(-1268150268));

				EllaVanLib.CEventLog.GetInstance().LogEvent(StringResolver.ResolveString(-1268150268), String.Format(MessageStrings.ln(), adminAddr, LastError));
			}
		}  

		return successСode;
	}

	private void _SendEmail(SCMLib.CTaskInfo taskAni, MailMessage message1)
	{
		SmtpClient smtp = new SmtpClient();
		smtp.Host = taskAni.strSmtpServer;
		smtp.Port = taskAni.nSmtpPort;
		// SmtpClient.Timeout is in milliseconds, so 1000000 allows 1000 seconds per send.
		smtp.Timeout = 1000000;

		// The credentials object is built with the default constructor, and none of its fields are
		// set.
		NetworkCredential authentificationInfo = new NetworkCredential();

		smtp.Credentials = authentificationInfo;

		message1.SubjectEncoding = System.Text.Encoding.UTF8; 
		message1.BodyEncoding =System.Text.Encoding.UTF8;

		// If the SMTP user already contains the separator string, it is used as the sender address
		// unchanged. Otherwise the separator and the domain name are appended, so user "ops"
		// becomes "ops" + separator + strDomainName.
		if (taskAni.strSmtpUser.Contains(StringResolver.ResolveString(-1268150258))) 
			message1.From = new System.Net.Mail.MailAddress(taskAni.strSmtpUser); 
		else
			message1.From = new System.Net.Mail.MailAddress(taskAni.strSmtpUser+StringResolver.ResolveString(-1268150258)+taskAni.strDomainName); 

		smtp.Send(message1);

		// Disposing the message also disposes its attachments; this line runs only when Send
		// returns without an exception.
		message1.Dispose(); 
	}

	/// <summary>
	/// Tests each filter entry in order. The entry is trimmed, three string substitutions are
	/// applied, and a fixed pattern replaces it if the result is empty. It is then wrapped in a
	/// fixed prefix and suffix and matched against the address, ignoring case. Returns true on the
	/// first match, and false when nothing matches, including for an empty list.
	/// </summary>
	private bool MatchesFilter( string eMail, ArrayList strFilter)
	{
		foreach( string strCondition in strFilter ) 
		{ 
			string strF = strCondition;

			strF = strF.Trim();
			strF = strF.Replace(StringResolver.ResolveString(-1268139423), StringResolver.ResolveString(-1268150218));
			strF = strF.Replace(StringResolver.ResolveString(-1268150239), StringResolver.ResolveString(-1268150231));
			strF = strF.Replace(StringResolver.ResolveString(-1268150064), StringResolver.ResolveString(-1268150056));

			if ( strF.Length == 0 )
				strF = StringResolver.ResolveString(-1268150231);

			if (Regex.IsMatch(eMail, StringResolver.ResolveString(-1268150077) + strF + StringResolver.ResolveString(-1268150069), RegexOptions.IgnoreCase))
			{
				return true;
			}
		}  
		return false;
	} 
}
