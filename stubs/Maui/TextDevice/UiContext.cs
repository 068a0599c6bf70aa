// Stand-in of the phone that MAUI runs on (the text device): its UI thread. Posted work runs in order on the thread
// that runs the device, and async void operations are counted, so the device knows when the app is idle.
namespace Microsoft.Maui.TextDevice;

internal sealed class UiContext : SynchronizationContext
{
	readonly object gate = new();
	readonly Queue<(SendOrPostCallback Callback, object State)> queue = new();
	readonly Thread thread = Thread.CurrentThread;
	int operations;

	/// <summary>Async void methods that have started and not yet finished.</summary>
	public int Operations => Volatile.Read(ref operations);

	public bool OnUiThread => Thread.CurrentThread == thread;

	public override void Post(SendOrPostCallback d, object state)
	{
		lock (gate)
		{
			queue.Enqueue((d, state));
			Monitor.PulseAll(gate);
		}
	}

	public override void Send(SendOrPostCallback d, object state)
	{
		if (OnUiThread)
		{
			d(state);
			return;
		}
		Exception error = null;
		using var done = new ManualResetEventSlim();
		Post(_ =>
		{
			try { d(state); }
			catch (Exception e) { error = e; }
			finally { done.Set(); }
		}, null);
		done.Wait();
		if (error != null)
			throw new InvalidOperationException("Sent work failed on the UI thread", error);
	}

	public override SynchronizationContext CreateCopy() => this;

	public override void OperationStarted() => Interlocked.Increment(ref operations);

	public override void OperationCompleted()
	{
		Interlocked.Decrement(ref operations);
		Wake();
	}

	/// <summary>Wakes a WaitFor to check again (a question arrived, an operation ended).</summary>
	public void Wake()
	{
		lock (gate)
			Monitor.PulseAll(gate);
	}

	/// <summary>Runs the oldest posted work; false when none waits. What it throws escapes: the app crashed.</summary>
	public bool RunOne()
	{
		(SendOrPostCallback Callback, object State) item;
		lock (gate)
		{
			if (queue.Count == 0)
				return false;
			item = queue.Dequeue();
		}
		item.Callback(item.State);
		return true;
	}

	/// <summary>Blocks until work is posted or ready() holds (checked again whenever Wake is called); false when the
	/// time ran out first.</summary>
	public bool WaitFor(Func<bool> ready, TimeSpan timeout)
	{
		var until = DateTime.UtcNow + timeout;
		lock (gate)
		{
			while (queue.Count == 0 && !ready())
			{
				var left = until - DateTime.UtcNow;
				if (left <= TimeSpan.Zero)
					return false;
				Monitor.Wait(gate, left);
			}
			return true;
		}
	}
}
