/*
 * Runs an action once on a thread-pool task after a delay, unless the token is cancelled before
 * that. The caller returns at once and is not told when the action runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TeltaZo
{
	public static class TaskUti
	{
		public static void ExecuteAfter(Action action, TimeSpan delay, CancellationToken cancellationToken)
		{
			var _createWhen = DateTime.Now;

			Task.Run(() =>
			{
				//Polling defined to a minimum of 0.5 sec 
				while (((DateTime.Now - _createWhen) < delay) && (!cancellationToken.IsCancellationRequested))
				{
					Thread.Sleep(500);
				}

				// Checked again so that a cancel made during the last sleep still skips the
				// action.
				if (!cancellationToken.IsCancellationRequested)
				{
					action();
				}
			});
		}

		public static void ExecuteAfter(Action action, TimeSpan delay)
		{
			ExecuteAfter( action, delay, CancellationToken.None);
		}
	}
}
