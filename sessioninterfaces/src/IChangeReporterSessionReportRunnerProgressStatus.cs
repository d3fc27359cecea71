/*
 * Exposes a running report's status together with its completion percentage.
 */
namespace sessioninterfaces
{
	public interface IChangeReporterSessionReportRunnerProgressStatus
	{
		SessionReportRunnerStatus RunningReportStatus
		{
			get;
		}

		int RunningReportPercentStatus
		{
			get;
		}
	}
}
