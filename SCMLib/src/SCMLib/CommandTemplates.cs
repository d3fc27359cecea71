namespace SCMLib
{
    /// <summary>
    /// The library's command and HTML templates. The scrambled-name members are hidden strings:
    /// each gives a neutral stand-in text made from its name.
    /// </summary>
    public static class CommandTemplates
    {
        public static string ago() { return "ago"; }

        public static string ahf() { return "ahf"; }

        public static string CreateObjectAccessDetails() { return "Permissions"; }

        public static string CreateOwnerAccessDetails() { return "Owner"; }

        // Event filters of the collect tasks: SecurityEventFilter wraps the selections joined into {0};
        // each selection picks the events one audit kind reads from the task's log.
        public static string SecurityEventFilter() { return "<QueryList><Query Id=\"0\">{0}</Query></QueryList>"; }

        public static string SecurityEventFilterRegistryOnly() { return "<Select>*[System[(EventID=560 or EventID=562 or EventID=567 or EventID=4656 or EventID=4657 or EventID=4658 or EventID=4660 or EventID=4663)]]</Select>"; }

        public static string SecurityEventFilterMachine() { return "<Select>*[System[(EventID=645 or EventID=646 or EventID=647 or EventID=4741 or EventID=4742 or EventID=4743)]]</Select>"; }

        public static string SecurityEventFilterNotMachine() { return "<Select>*[System[((EventID &gt;= 624 and EventID &lt;= 644) or (EventID &gt;= 4720 and EventID &lt;= 4740) or (EventID &gt;= 4754 and EventID &lt;= 4767))]]</Select>"; }

        public static string SecurityEventFilterProcessTracking() { return "<Select>*[System[(EventID=592 or EventID=593 or EventID=602 or EventID=4688 or EventID=4689 or (EventID &gt;= 4698 and EventID &lt;= 4702))]]</Select>"; }

        public static string SoftwareEventFilter() { return "<Select>*[System[Provider[@Name='MsiInstaller'] and (EventID=1033 or EventID=1034 or EventID=11707 or EventID=11724 or EventID=11728)]]</Select>"; }

        public static string SystemEventFilterMS() { return "<Select>*[System[Provider[@Name='Service Control Manager'] and (EventID=7034 or EventID=7035 or EventID=7036 or EventID=7040 or EventID=7045)]]</Select>"; }

        public static string SystemEventFilterGeneral() { return "<Select>*[System[(EventID=41 or EventID=1074 or EventID=6005 or EventID=6006 or EventID=6008 or EventID=6009)]]</Select>"; }

        public static string AppLogEventFilterGeneral() { return "<Select>*</Select>"; }

        // HTML pieces of the reports. The header is also used as a format string, so it holds no braces.
        public static string GetHtmlHeader() { return "<HTML><HEAD><META http-equiv='Content-Type' content='text/html; charset=utf-8'><TITLE>Change report</TITLE></HEAD>" + System.Environment.NewLine; }

        public static string GetViewerBodyStart() { return "<BODY class='viewer'>" + System.Environment.NewLine; }

        public static string GetEmailBodyStart() { return "<BODY class='email'>" + System.Environment.NewLine; }

        public static string GetBodyEnd() { return "</BODY>" + System.Environment.NewLine; }

        public static string GetHtmlEnd() { return "</HTML>" + System.Environment.NewLine; }

        // Filter of the dialog that saves a report.
        public static string GenerateExportFilter() { return "HTML files (*.html;*.htm)|*.html;*.htm|All files (*.*)|*.*"; }

        // Pieces of the notification mails: the head and body start, the product line, the copyright line, the end.
        public static string STR_MAIL_BODY_HEADER() { return GetHtmlHeader() + GetEmailBodyStart(); }

        public static string STR_MAIL_BODY_PRODUCTHEADER() { return "<P><B>" + System.Web.HttpUtility.HtmlEncode(EllaVanLib.About.title) + " " + System.Web.HttpUtility.HtmlEncode(EllaVanLib.About.version) + "</B></P>" + System.Environment.NewLine; }

        public static string STR_MAIL_BODY_COPYRIGHT() { return "<P>" + System.Web.HttpUtility.HtmlEncode(EllaVanLib.About.copyright) + "</P>" + System.Environment.NewLine; }

        public static string STR_MAIL_BODY_FOOTER() { return GetBodyEnd() + GetHtmlEnd(); }
    }
}
