/*
 * Sends administrators an email per report, attaching a temporary file with the error text of the
 * collected changes, and also sends a subscription mail through the change-reporter library.
 * SendEmailReports passes one shared errors list through every SendReport call, so failures
 * recorded while sending one report travel with the mails sent after it. Each SendReport call owns
 * a randomly named temp directory that it deletes when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SCMLib;

sealed class ReportSender
{
    private readonly SCMLib.TaskInfo.Version2.CTaskInfo Info;
    private readonly EditionType Edition;

    public ReportSender(SCMLib.TaskInfo.Version2.CTaskInfo cinfo, EditionType edition)
    {
        Info = cinfo;
        Edition = edition;
    }

    /// <summary>
    /// Reports are sent one at a time in list order; the errors list is both an input to each mail
    /// and a sink for new failures.
    /// </summary>
    public void SendEmailReports(List<DataSaver> scChanges, List<SCMLib.Reporting.EmailReport> reports, List<SCMLib.ServerSessions.Error> errors)
    {
        foreach (var repF in reports)
            SendReport(scChanges, repF.ReportBody.ToString(), errors);
    }

    private void SendReport(List<DataSaver> scChanges,
        string reportBody, List<SCMLib.ServerSessions.Error> errors)
    {
        var scMailer = new CMailer(this.Info, reportBody);
        var errorsFull = string.Empty;
        try
        {
            // A random directory name keeps concurrent or repeated sends from sharing the same
            // errors file.
            var tmpPath = Funcs.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            errorsFull = tmpPath;

            if (!Directory.Exists(errorsFull)) Directory.CreateDirectory(errorsFull);

            string errorsFile = Funcs.Combine(errorsFull, LocalizedStrings.ErrorsFileName());
            var errorsFileSize = WriteErrorsToFile(errorsFile, scChanges);

            // A zero count means no change produced error text, so the mail goes out without an
            // attachment.
            if (errorsFileSize > 0) scMailer.AddAttachment(errorsFile);
        }
        catch (Exception ex)
        {
            // An attachment failure is recorded before sending, so it is included in this same
            // mail and the mail is still sent.
            errors.Add(new SCMLib.ServerSessions.Error(SCMLib.ServerSessions.SeverityLevel.Error,
                Environment.MachineName, string.Format(SCMLib.Properties.Resources.STR_ERR_ADD_ATTACHMENT, ex.Message)));
            Tracer.TraceFormatInfo(SCMLib.Properties.Resources.STR_ERR_ADD_ATTACHMENT, ex);
        }

        try
        {
            scMailer.SendMailToAdmins(errors);
        }
        catch (Exception ex)
        {
            // A send failure is recorded after the attempt, so only mails for later reports in the
            // same loop carry it.
            errors.Add(new SCMLib.ServerSessions.Error(SCMLib.ServerSessions.SeverityLevel.Error,
                Environment.MachineName, string.Format(SCMLib.Properties.Resources.STR_ERR_SEND_EMAIL, ex.Message)));
            Tracer.TraceFormatInfo(SCMLib.Properties.Resources.STR_ERR_SEND_EMAIL, ex);
        }
        finally
        {
            try
            {
                // If building the path failed, errorsFull is still empty and Directory.Exists
                // returns false, so nothing is deleted.
                if (Directory.Exists(errorsFull)) Directory.Delete(errorsFull, true);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("ChangeRepository.SendReport() cannot delete directory {0} : {1}", errorsFull, ex);
            }
        }
    }

    /// <summary>
    /// Returns the number of characters written, not bytes; for error texts "ab" and "cde" it
    /// returns 5. Texts that Funcs.TrimEmptyChars reduces to empty are skipped, but kept texts are
    /// written untrimmed.
    /// </summary>
    private long WriteErrorsToFile(string errorsFile, List<DataSaver> scChanges)
    {
        using (var errorsStream = new StreamWriter(errorsFile))
        {
            long fileSize = 0;
            foreach (var dsitem in scChanges)
            {
                var errorText = dsitem.GetErrorText(Info.UnescapedProfileName);
                if (!string.IsNullOrEmpty(Funcs.TrimEmptyChars(errorText)))
                {
                    errorsStream.Write(errorText);
                    errorsStream.Flush();
                    fileSize += errorText.Length;
                }
            }
            errorsStream.Flush();
            errorsStream.Close();
            return fileSize;
        }
    }

    /// <summary>
    /// Reads profile and SMTP settings from the info argument rather than the Info field; toReport
    /// is set by the library call at the end.
    /// </summary>
    public void SendSubscription(
        SCMLib.TaskInfo.Version2.CTaskInfo info,
        out string[] toReport)
    {
        var parameters = new sessioninterfaces.SubscriptionMailParameters();
        parameters.Provider = sessioninterfaces.eSessionProvider.psActiveDirectory;
        parameters.ManagedObjectName = sessioninterfaces.Shared_Methods.ConvertEncodedManObjNameToNormal(info.profileName);
        parameters.ProductName = "Ellavan Auditor";
        var report = new SCMLib.Reporting.HtmlReport2(new List<SCMLib.ServerSessions.Error>(), Globals.Edition, info.profileName);
        report.FillSrsReportFields(parameters);

        parameters.Sender = info.SmtpUserFrom;
        parameters.SubscriptionFilePath = sessioninterfaces.Shared_Methods.GetProviderSubscriptionFilePath(info.profileName, sessioninterfaces.eSessionProvider.psActiveDirectory);

        EllaVanLib.SMTPSettings smtpSettings = new EllaVanLib.SMTPSettings();
        smtpSettings.SmtpAuth = info.SmtpAuth;
        smtpSettings.SmtpPass = info.UnencryptedSmtpPass;
        smtpSettings.SmtpPort = info.SmtpPort;
        smtpSettings.SmtpServer = info.SmtpServer;
        smtpSettings.SmtpUserFrom = info.SmtpUserFrom;
        smtpSettings.SmtpUserName = info.SmtpUserName;
        smtpSettings.SmtpUseSSL = info.SmtpUseSSL;

        EllaVan.ChangeReporterProviderLib.SubscriptionUtils.SendSubscription(smtpSettings, parameters, out toReport);
    }
}
