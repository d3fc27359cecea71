using System;
using SCMLib;
using SCMLib.Impl;
using SCMLib.TaskInfo;

namespace CollectionRun
{
	/// <summary>
	/// The scheduled collection run: "-PROF=&lt;profile&gt;" (or a parameter line) names the profile;
	/// every server of it is collected, analysed and reported by DataProcessor.
	/// Exit 0 after the run, 1 when the command line names no profile that loads.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;
			try
			{
				taskInfo = TaskInfoLoader.LoadTaskInfoFromArgs(string.Join(" ", args));
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("The profile could not be loaded: {0}", ex.Message);
				return 1;
			}
			if (taskInfo == null)
			{
				Console.Error.WriteLine("No profile could be loaded from the command line: {0}", string.Join(" ", args));
				return 1;
			}
			new DataProcessor(taskInfo, Globals.Edition) { WithAnalysis = true }.Run();
			return 0;
		}
	}
}
