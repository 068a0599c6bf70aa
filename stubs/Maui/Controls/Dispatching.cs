// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Dispatching. The dispatcher posts to the phone's UI thread.
using Microsoft.Maui.TextDevice;

namespace Microsoft.Maui.Dispatching;

public interface IDispatcher
{
	bool Dispatch(Action action);
}

public static class DispatcherExtensions
{
	public static Task DispatchAsync(this IDispatcher dispatcher, Func<Task> func)
	{
		var done = new TaskCompletionSource();
		dispatcher.Dispatch(async () =>
		{
			try
			{
				await func();
				done.SetResult();
			}
			catch (Exception e)
			{
				done.SetException(e);
			}
		});
		return done.Task;
	}
}

/// <summary>The one dispatcher: the UI thread of the text device (Phone.Post).</summary>
internal sealed class UIDispatcher : IDispatcher
{
	public static readonly UIDispatcher Instance = new();

	public bool Dispatch(Action action)
	{
		Phone.Post(action);
		return true;
	}
}
