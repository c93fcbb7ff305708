/*
 * Runs an action on the UI thread and returns a task that completes when the action finishes. If
 * the action throws, the exception is logged with the current username (empty if unset) and then
 * faults the task, so the awaiting caller still sees it.
 */
using System.Threading.Tasks;
using Polly;
using EldeVia.Exceptions;
using EldeVia.Extensions;
using EldeVia.Models;
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace EldeVia.Utils
{
	public static class DeviceHelper
	{
		public static Task RunOnMainThreadAsync(Action action)
		{
			var tcs = new TaskCompletionSource<object>();

			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					action();
					tcs.SetResult(null);
				}
				catch (Exception e)
				{
                    var crashesService = new Services.Crashes.CrashesService();
                    crashesService.LogError(e, Settings.Username ?? string.Empty, nameof(DeviceHelper), nameof(RunOnMainThreadAsync));
                    tcs.SetException(e);
				}
			});

			return tcs.Task;
		}
	}
}
