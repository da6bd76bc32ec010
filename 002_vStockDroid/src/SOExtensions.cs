/*
 * Small helpers: the local current time and a timeout wrapper for tasks.
 */
using System;
using System.Threading.Tasks;

namespace vStock.Droid
{
	public static class SOExtensions
	{
		public static DateTime Adesso()
		{
			return DateTime.Now;
		}

		#region WithTimeout

		/// <summary>
		/// Task with timeout
		/// </summary>
		/// <param name="task"></param>
		/// <param name="timeOut"></param>
		/// <returns></returns>
		public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeOut)
		{
			// Returns the task's result if it completes before the delay, otherwise default(T),
			// such as null or 0. The task itself keeps running.
			var result = await Task.WhenAny(task, Task.Delay(timeOut)).ConfigureAwait(false);
			if (result is Task<T>)
				return task.Result;
			else
				return default(T);
		}

		#endregion
	}
}
