using System;
using System.Collections.Generic;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;
using SCMLib.Properties;
using EllaVanLib;

namespace SCMLib.Impl
{
    public class MailHelper
    {
        SCMLib.TaskInfo.Version2.CTaskInfo csl;

        // Helpers
        public MailHelper(SCMLib.TaskInfo.Version2.CTaskInfo taskInfo)
        {
            this.csl = taskInfo;
        }

        /// <summary>
        /// The status line wraps STR_EVAL_FINISHED between two StringResolver strings before it is
        /// formatted into STR_ERR_FINISHED.
        /// </summary>
        public void SendMail_EvalFinished()
        {
            string text = CommandTemplates.STR_MAIL_BODY_HEADER();

            // Name of product and version
            text += CommandTemplates.STR_MAIL_BODY_PRODUCTHEADER();

            // Scan has finished
            text += String.Format(Resources.STR_ERR_FINISHED,
                StringResolver.axq(1787405027) + Resources.STR_EVAL_FINISHED + StringResolver.axq(1787404804));
            text += StringResolver.axq(1787404810);
            text += StringResolver.axq(1787404810);

            // Horizontal line
            text += Resources.HorizonatalLine;
            text += StringResolver.axq(1787404810);

            // Footer of admin message
            text += string.Format(Resources.STR_MAIL_BODY_ADMIN_FOOTER);

            // Product info
            text += CommandTemplates.STR_MAIL_BODY_COPYRIGHT();
            text += CommandTemplates.STR_MAIL_BODY_FOOTER();
            
            CMailer mailer = new CMailer(csl, text);
            List<Error> errs = new List<Error>();
            // The error list is created locally and not returned, so problems CMailer records in
            // it do not reach the caller.
            mailer.SendMailToAdmins(errs);
        }

        /// <summary>
        /// Same layout as SendMail_EvalFinished, with STR_COMMERCIAL_EXPIRED as the status text.
        /// </summary>
        public void SendMail_CommercFinished()
        {
            string text = CommandTemplates.STR_MAIL_BODY_HEADER();
            text += CommandTemplates.STR_MAIL_BODY_PRODUCTHEADER();
            text += String.Format(Resources.STR_ERR_FINISHED,
                StringResolver.axq(1787405027) + Resources.STR_COMMERCIAL_EXPIRED + StringResolver.axq(1787404804));
            text += StringResolver.axq(1787404810);
            text += StringResolver.axq(1787404810);
            text += Resources.HorizonatalLine;
            text += StringResolver.axq(1787404810);
            text += string.Format(Resources.STR_MAIL_BODY_ADMIN_FOOTER);
            text += CommandTemplates.STR_MAIL_BODY_COPYRIGHT();
            text += CommandTemplates.STR_MAIL_BODY_FOOTER();
            CMailer mailer = new CMailer(csl, text);
            List<Error> errs = new List<Error>();
            mailer.SendMailToAdmins(errs);
        }

        public void SendMail_BuildNewerThanSupport()
        {
            string text = CommandTemplates.STR_MAIL_BODY_HEADER();
            text += CommandTemplates.STR_MAIL_BODY_PRODUCTHEADER();
            // Here the status text comes from LicenseHelper.GetOldLicenseGenerationText instead of
            // a resource string.
            text += String.Format(Resources.STR_ERR_FINISHED, 
                EllaVanLib.LicenseHelper.GetOldLicenseGenerationText(true, StringResolver.axq(1787404863)));
            text += StringResolver.axq(1787404810);
            text += StringResolver.axq(1787404810);
            text += Resources.HorizonatalLine;
            text += StringResolver.axq(1787404810);
            text += string.Format(Resources.STR_MAIL_BODY_ADMIN_FOOTER);
            text += CommandTemplates.STR_MAIL_BODY_COPYRIGHT();
            text += CommandTemplates.STR_MAIL_BODY_FOOTER();
            CMailer mailer = new CMailer(csl, text);
            List<Error> errs = new List<Error>();
            mailer.SendMailToAdmins(errs);
        }
    }
}
