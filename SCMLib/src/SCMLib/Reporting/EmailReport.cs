using System.Text;

namespace SCMLib.Reporting
{
    /// <summary>
    /// Helper class to build reports to be sent with email.
    /// </summary>
    public class EmailReport
    {
        StringBuilder m_ReportBuilder = new StringBuilder();
        public StringBuilder ReportBody
        {
            get { return m_ReportBuilder; }
            set { m_ReportBuilder = value; }
        }
    }
}
