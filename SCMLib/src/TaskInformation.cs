/*
 * Copies one scheduled task's properties into read-only fields once, in the constructor, and
 * derives three of them: a folder name that always ends in a backslash, a flag telling whether run
 * time is limited, and a flag word built from the hidden and enabled states.
 */
using System;
using EllaVan.Win32.TaskScheduler;

/// <summary>
/// What the snapshot records of one scheduled task.
/// </summary>
internal sealed class TaskInformation
{
	private const int TASK_FLAG_DISABLED = 0x4;
	private const int TASK_FLAG_HIDDEN = 0x200;

	public readonly string FolderName;
	public readonly string Name;
	public readonly string Parameters;
	public readonly string Status;
	public readonly DateTime NextRunTime;
	public readonly int Priority;
	public readonly DateTime MostRecentRunTime;
	public readonly bool MaxRunTimeLimited;
	public readonly TimeSpan MaxRunTime;
	public readonly int IdleWaitMinutes;
	public readonly int IdleWaitDeadlineMinutes;
	public readonly bool Hidden;
	public readonly int Flags;
	public readonly string Creator;
	public readonly string Comment;
	public readonly string ApplicationName;
	public readonly string AccountName;
	public readonly string WorkingDirectory;
	public readonly string Triggers;
	public readonly bool Enabled;

	public TaskInformation(Task task, string folderPath)
	{
		// Appends a backslash only when missing, so a task name can be joined straight on:
		// "Reports" becomes "Reports\", "Reports\" stays as is; a null folderPath throws here.
		FolderName = folderPath.EndsWith("\\") ? folderPath : folderPath + "\\";
		Name = task.Name;
		Parameters = task.Parameters;
		Status = task.State.ToString();
		NextRunTime = task.NextRunTime;
		Priority = task.Priority;
		MostRecentRunTime = task.LastRunTime;
		MaxRunTime = task.MaxRunTime;
		// A zero MaxRunTime is read as no limit, so MaxRunTimeLimited is false only in that case.
		MaxRunTimeLimited = task.MaxRunTime != TimeSpan.Zero;
		IdleWaitMinutes = task.IdleWaitMinutes;
		IdleWaitDeadlineMinutes = task.IdleDeadlineMinutes;
		Hidden = task.Hidden;
		Enabled = task.Enabled;
		// Example: a hidden, disabled task gets 0x200 | 0x4 = 0x204; a visible, enabled task gets
		// 0.
		Flags = (Hidden ? TASK_FLAG_HIDDEN : 0) | (Enabled ? 0 : TASK_FLAG_DISABLED);
		Creator = task.Creator;
		Comment = task.Comment;
		ApplicationName = task.ApplicationName;
		AccountName = task.AccountName;
		WorkingDirectory = task.WorkingDirectory;
		// Triggers holds the task's Schedule text, not a list of trigger objects.
		Triggers = task.Schedule;
	}
}
