/*
 * Collects every scheduled task on a computer by walking the Task Scheduler folder tree, and turns
 * each task into a WindowsTask record. EnumerateTaskRecords first compares the local and target
 * library versions and reports a mismatch through onError. It then builds one record per task
 * while the caller iterates. Errors are isolated per task and per folder, so a bad entry is traced
 * and skipped instead of ending the walk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using EllaVan.Win32.TaskScheduler;
using SCMLib;
using SCMLib.DataCollecting;
using SCMLib.Properties;

/// <summary>
/// Reads the scheduled tasks of a computer through the Task Scheduler library
/// </summary>
internal static class TaskSchedulerReader
{
	/// <summary>
	/// Detect whether the Task Scheduler library of the target is higher than the local one
	/// </summary>
	/// <param name="machineName">Target computer</param>
	private static bool IsTaskServiceHigherThanMinorVer1(string machineName)
	{
		Version localTaskServiceVer;
		Version targetTaskServiceVer;
		bool isUsingWMI = false;
		try
		{
			using (TaskService localService = new TaskService())
			{
				localTaskServiceVer = localService.HighestSupportedVersion;
			}
			using (TaskService targetService = new TaskService(machineName))
			{
				targetTaskServiceVer = targetService.HighestSupportedVersion;
			}
			// When the local minor version is above 1, the result is whether the target's version
			// is higher: local 1.3 with target 1.4 gives true. Otherwise only the target platform
			// version is checked against 60.
			isUsingWMI = localTaskServiceVer.Minor > 1
				? localTaskServiceVer < targetTaskServiceVer
				: PlatformInfo.GetComputerPlatforom(machineName).Version >= 60;
		}
		catch
		{
			// Any failure, such as an unreachable target, yields false, so no version warning is
			// raised.
			isUsingWMI = false;
		}
		return isUsingWMI;
	}

	///<summary>
	/// Returns List of <see cref="TaskInformation"/> as logs 
	///</summary>
	/// <param name="computerName"></param>
	/// <returns>List of task logs</returns>
	private static List<TaskInformation> GetAllTasks(string computerName)
	{
		List<TaskInformation> taskList = new List<TaskInformation>();
		if (string.IsNullOrEmpty(computerName))
		{
			// A null or empty name returns an empty list without creating a TaskService.
			return taskList;
		}

		try
		{
			using (TaskService service = new TaskService(computerName))
			{
				RecurseTasks(taskList, service.RootFolder);
			}
		}
		catch (Exception e)
		{
			Trace.TraceWarning(e.ToString());
			// The partial result of the failed walk is discarded so that the retry, made with the
			// second TaskService constructor, does not add tasks twice. An exception from the
			// retry is not caught here and reaches the code iterating EnumerateTaskRecords.
			taskList.Clear();
			using (TaskService service = new TaskService(computerName, true))
			{
				RecurseTasks(taskList, service.RootFolder);
			}
		}
		return taskList;
	}

	/// <summary>
	/// Walks the tree depth-first, adding each folder's tasks before those of its subfolders. A
	/// subfolder that throws is traced under its parent's name and its siblings are still read. An
	/// exception from reading the starting folder itself reaches GetAllTasks.
	/// </summary>
	private static void RecurseTasks(List<TaskInformation> outTasklist, TaskFolder taskFolder)
	{
		TaskCollection taskCollection = taskFolder.Tasks;
		GetAllTasksInFolder(outTasklist, taskCollection, taskFolder.Path);
		TaskFolderCollection taskFolders = taskFolder.SubFolders;
		if(taskFolders == null)
		{
			return;
		}
		for (int i = 0; i < taskFolders.Count; i++)
		{
			try
			{
				RecurseTasks(outTasklist, taskFolders[i]);					
			}
			catch (Exception e)
			{
				Trace.TraceError("\r\n(ScheduledTasks)An execption occurred in " + taskFolder.Name + " " + e.ToString());
			}
		}

	}

	/// <summary>
	/// Adds the tasks of one folder to the list
	/// </summary>
	///<param name="outTasklist"> List of task logs</param>
	///<param name="tasks"> Tasks of the folder</param>
	///<param name="path"> Path of the folder</param>
	private static void GetAllTasksInFolder(List<TaskInformation> outTasklist, TaskCollection tasks, string path)
	{
		try
		{
			if (tasks == null)
			{
				return;
			}
			for (int i = 0; i < tasks.Count; i++)
			{
				try
				{
					outTasklist.Add(new TaskInformation(tasks[i], path));
				}
				catch (Exception e)
				{
					Trace.TraceError("\r\n(ScheduledTasks)An execption occurred in " + tasks[i].Name +" " + e.ToString());
				}
			}
		}
		catch (Exception e)
		{
			Trace.TraceError("\r\n(ScheduledTasks)An execption occurred in " + path + "." + e.ToString());
		}
	}

	/// <summary>
	/// Lazy iterator: nothing connects until enumeration starts, and each record is built only when
	/// requested.
	/// </summary>
	public static IEnumerable<RecordBuilder> EnumerateTaskRecords(string computerName, ErrorHandler onError)
	{
		if (string.IsNullOrEmpty(computerName))
		{
			yield break;
		}
		if (IsTaskServiceHigherThanMinorVer1(computerName))
		{
			// The version mismatch is only reported, with code 0 and a fresh record, and the tasks
			// are still read.
			onError(Resources.TargetTaskSchedulerLibraryVersionIsHigher, 0, new RecordBuilder(computerName, Resources.WindowsTask, "WindowsTask"), "WindowsTask");
		}

		foreach (TaskInformation task in GetAllTasks(computerName))
		{
			RecordBuilder item = null;
			try
			{
				item = new RecordBuilder(computerName, Resources.WindowsTask, "WindowsTask");
				// ItemName, the folder name followed directly by the task name, is both the record
				// key and an ordinary property.
				item.SetKeyProperty("ItemName", task.FolderName + task.Name);
				item.AddProperty("ItemName", task.FolderName + task.Name);
				item.AddProperty("Parameters", task.Parameters);
				item.AddProperty("Status", task.Status);
				item.AddProperty("NextRunTime", task.NextRunTime);
				item.AddProperty("Priority", task.Priority);
				item.AddProperty("MostRecentRunTime", task.MostRecentRunTime);
				item.AddProperty("MaxRunTimeLimited", task.MaxRunTimeLimited);
				item.AddProperty("MaxRunTime", task.MaxRunTime);
				item.AddProperty("IdleWaitMinutes", task.IdleWaitMinutes);
				item.AddProperty("IdleWaitDeadlineMinutes", task.IdleWaitDeadlineMinutes);
				item.AddProperty("Hidden", task.Hidden);
				item.AddProperty("Flags", task.Flags);
				item.AddProperty("Creator", task.Creator);
				item.AddProperty("Comment", task.Comment);
				item.AddProperty("ApplicationName", task.ApplicationName);
				item.AddProperty("AccountName", task.AccountName);
				item.AddProperty("WorkingDirectory", task.WorkingDirectory);
				item.AddProperty("Triggers", task.Triggers);
				item.AddProperty("Enabled", task.Enabled.ToString());
			}
			catch (Exception e)
			{
				COMException comException = e as COMException;
				// onError is called only when it is set and only for COM exceptions whose code
				// differs from -2147216616. The trace is written only when onError returns true.
				// Other exception types are not reported.
				if (comException != null && comException.ErrorCode != -2147216616 && onError != null
					&& onError(string.Format(Resources.ScheduledTasksProvError, e.Message, task.Name), ServerInfoProvider.GetVaildErrorCodeFromException(e), item, "WindowsTask"))
				{
					Trace.TraceError("(ScheduledTasks)Reading a task failed: {0}", e);
				}
				// A null item means the RecordBuilder constructor threw, so nothing is yielded.
				// Otherwise the partly filled record is yielded with IsFailed set.
				if (item == null)
				{
					continue;
				}
				item.IsFailed = true;
			}

			yield return item;
		}
	}
}
