/*
 * Runs a report-writing job under a progress window and reports whether it finished without being
 * cancelled. TaskLauncher creates the window, attaches it to the controller and passes both to a
 * ProgressTask, which the window runs through Do. RunTask writes the report through the
 * controller, and CancelTask sets the controller's abort flag, which RunTask reads afterwards.
 * ByteTransform is a separate helper that rewrites a byte array in place with a keyed XOR stream.
 */
using System;

using EllaVanLib;

using System.Net.Mail;

/// <summary>
/// Обертка запуска задачи на мониторинг аудита
/// </summary>
internal static class TaskLauncher
{
	internal static bool LaunchWithProgress( ProgressController controller, int first, int second, System.Collections.Generic.List<System.DateTime> dates, SCMLib.CTaskInfo taskInfo, string objectName)
	{
		// Fixed starting and maximum values of 1, giving a single-step run.
		int currentValue = 1;
		int maxValue = 1;
		bool ret = ExecuteWithProgress( controller, currentValue, maxValue, first, second, dates, taskInfo, objectName);
		return ret;
	}

	internal static bool ExecuteWithProgress( ProgressController controller, int currentValue, int maxValue, int first, int second, System.Collections.Generic.List<System.DateTime> dates, 
		SCMLib.CTaskInfo taskInfo, string objectName )
	{
		ProgressBarF tF1 = new ProgressBarF();
		// The controller is given the window before the task is built, so it holds the same window
		// that the task later completes.
		controller.ProgressBar = tF1;

		ProgressTask t = new ProgressTask( tF1, controller, currentValue, maxValue, first, second, dates, taskInfo, objectName);
		tF1.Do(t);
		// Read after Do returns; this is the flag that RunTask sets.
		bool retVal = t.GetSucceeded();
		return retVal;
	}
}

internal static class ByteTransform
{
	/// <summary>
	/// пробный байтовый шифратор
	/// </summary>
	/// <param name="salt"></param>
	/// <param name="data"></param>
	/// <returns></returns>
	public static byte[] TransformBytes( byte[] salt, byte[] data)
	{
		// Salt needs at least three bytes: salt[1] is the key, and salt[0] and salt[2] seed the
		// generator. Data is changed in place and the same array is returned.
		byte key, length, prev;
		uint seed;
		key = salt[1];
		// The byte cast limits processing to the first Length mod 256 bytes, so a 300-byte array
		// has only its first 44 bytes transformed.
		length = (byte)data.Length;
		// Addition binds tighter than XOR, so this computes 11 ^ (key + 7), truncated to a byte.
		prev = (byte)(11 ^ key + 7); 

		seed = (uint)(salt[0] + (salt[2]<<8)); 
		seed += ((uint)prev)<<3; 

		ushort mask=0;

		for ( int index =0; index < length; index++)
		{
			// A linear congruential step runs on every even index. Its upper 16 bits supply two
			// mask bytes: the low byte is used at the even index, and after the shift the high
			// byte is used at the next odd index.
			if ((index & 1) == 0)
			{
				seed = seed * 214013 + 2531011; 
				mask = (ushort)( seed >> 16); 
			}

			byte keyByte = (byte)mask;
			mask >>= 8;

			byte original = data[index];
			// Each output byte mixes the key, the previous original byte plus 3 and the mask byte,
			// and only the low 8 bits survive the cast. prev then takes the original byte, not the
			// output byte.
			data[ index] = (byte)( original ^ key ^ (prev+3) ^ keyByte);

			prev = original;
		}

		return data;
	}
}

/// <summary>
/// фоновая задача для аудита
/// </summary>
internal sealed class ProgressTask : EllaVanLib.ILongTask
{
	private ProgressBarF progressBar;
	private ProgressController controller;
	private int first;
	private int second;
	private System.Collections.Generic.List<System.DateTime> dates;
	private SCMLib.CTaskInfo taskInfo;
	private bool succeeded = false;
	private string objectName = string.Empty;

	public ProgressTask(ProgressBarF bar, ProgressController controller, int currentValue, int maxValue, int first, int second, 
		System.Collections.Generic.List<System.DateTime> dates, SCMLib.CTaskInfo taskInfo, string objectName)
	{
		this.first = first;
		this.second = second;
		this.dates = dates;
		this.taskInfo = taskInfo;
		this.objectName = objectName;
		this.controller = controller;

		if ( bar != null )
			progressBar = bar;
		// The constructor writes the start and maximum values into the shared controller.
		controller.CurrentValue = currentValue;
		controller.MaxValue = maxValue;
	}

	public bool GetSucceeded()
	{
		return succeeded;
	}

	/// <summary>
	/// отработка событий прогрессбара - начального окна
	/// </summary>
	public void RunTask()
	{
		controller.WriteReport( first, second, dates, taskInfo, objectName);
		// Success means WriteReport returned and CancelTask had not set the abort flag.
		succeeded = !controller.IsAborted();
		if ( progressBar != null )
		{
			progressBar.Complete();
			// Cleared after Complete, so a repeated RunTask call does not complete the window a
			// second time.
			progressBar = null;
		}
	}

	/// <summary>
	/// отработка кнопки прерывания
	/// </summary>
	public void CancelTask()
	{
		controller.SetAborted(true);
	}
}
