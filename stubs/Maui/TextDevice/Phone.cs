// Stand-in of the phone that MAUI runs on: its state (network, position, storage, permissions), the UI thread and
// the questions it puts to its user. The Essentials and plug-in stand-ins read it; the text device (TextPhone) sets it.
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;

[assembly: InternalsVisibleTo("Plugins")]
[assembly: InternalsVisibleTo("ValleBex.Tests")]

namespace Microsoft.Maui.TextDevice;

/// <summary>A question that waits for the user: an alert, an action sheet, a prompt, a camera or gallery picture.</summary>
internal sealed class Question
{
	public string Kind { get; init; }
	public string Text { get; init; }
	public string[] Options { get; init; } = Array.Empty<string>();
	public TaskCompletionSource<string> Answer { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
}

/// <summary>A view that the device's `camera` command reads a barcode into (ZXing's CameraBarcodeReaderView).</summary>
internal interface ICameraView
{
	bool IsDetecting { get; }
	void Detect(string barcode);
}

/// <summary>A view that the device's `draw` command draws on and Screenshot paints (the toolkit's DrawingView).</summary>
internal interface IDrawingSurface
{
	void AddLine(IReadOnlyList<Microsoft.Maui.Graphics.PointF> points);
	IEnumerable<IReadOnlyList<Microsoft.Maui.Graphics.PointF>> LinePoints { get; }
}

internal static class Phone
{
	/// <summary>Where Preferences, SecureStorage and the cache live (--data).</summary>
	public static string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "vallebex-phone");

	public static bool NetworkOn { get; private set; } = true;
	public static event Action NetworkChanged;

	public static void SetNetwork(bool on)
	{
		if (NetworkOn == on)
			return;
		NetworkOn = on;
		NetworkChanged?.Invoke();
	}

	/// <summary>The phone's position (Copenhagen unless --location or `location` says otherwise); none after `location none`.</summary>
	public static double Latitude { get; set; } = 55.6761;
	public static double Longitude { get; set; } = 12.5683;
	public static bool HasLocation { get; set; } = true;

	/// <summary>Permission names (as Permissions' classes are named: LocationWhenInUse, Camera, ...) that the user denies.</summary>
	public static HashSet<string> DeniedPermissions { get; } = new(StringComparer.OrdinalIgnoreCase);

	public static TextWriter Out { get; set; } = Console.Out;

	public static void Print(string line) => Out.WriteLine(line);

	/// <summary>The UI thread's context; work posted before the device first runs runs at once, work that an ended run
	/// still posts is never run.</summary>
	public static SynchronizationContext UI { get; set; }

	public static void Post(Action action)
	{
		if (UI == null)
			action();
		else
			UI.Post(_ => action(), null);
	}

	/// <summary>Questions that wait for an answer, oldest first; the device shows the first.</summary>
	public static List<Question> Questions { get; } = new();

	public static Task<string> Ask(string kind, string text, params string[] options)
	{
		var q = new Question { Kind = kind, Text = text, Options = options };
		lock (Questions)
			Questions.Add(q);
		Wake?.Invoke();
		return q.Answer.Task;
	}

	/// <summary>Wakes the device's loop when something arrives from another thread (a question).</summary>
	internal static Action Wake { get; set; }

	/// <summary>The phone's clock: real time, moved on by the device's `wait` beyond what it really waited.</summary>
	public static DateTime Now => DateTime.Now + Skipped;
	internal static TimeSpan Skipped { get; set; }

	/// <summary>Popups shown over the page (Mopups), the top one last.</summary>
	public static List<Page> Popups { get; } = new();

	/// <summary>Local notifications that wait for their time, one per id.</summary>
	public static List<(int Id, DateTime At, string Text)> Notifications { get; } = new();

	/// <summary>Raised when the device starts an app afresh (on a phone, a new process): stand-ins clear their static
	/// state there (event subscribers of the last run's pages, the focus, ...).</summary>
	internal static event Action Restarting;

	/// <summary>A fresh phone: what the device does before each run.</summary>
	internal static void Reset(string dataDirectory, double? latitude, double? longitude, TextWriter output)
	{
		Restarting?.Invoke();
		DataDirectory = dataDirectory;
		NetworkOn = true;
		Latitude = latitude ?? 55.6761;
		Longitude = longitude ?? 12.5683;
		HasLocation = true;
		DeniedPermissions.Clear();
		Out = output;
		lock (Questions)
			Questions.Clear();
		Popups.Clear();
		lock (Notifications)
			Notifications.Clear();
		Skipped = TimeSpan.Zero;
	}
}
