// Stand-in of the phone that MAUI runs on (the text device): runs a MAUI app on the calling thread, prints its screen,
// questions and notifications, and reads the user's commands and answers, one a line.
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.TextDevice;

/// <summary>The device's command-line options: --data DIR, --location LAT,LON, --api URL.</summary>
public sealed record TextPhoneOptions(string Data, double? Latitude, double? Longitude, string Api)
{
	public static TextPhoneOptions Parse(string[] args)
	{
		string data = Path.Combine(Path.GetTempPath(), "vallebex-phone"), api = null;
		double? lat = null, lon = null;
		for (var i = 0; i < args.Length; i++)
		{
			var value = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException($"{args[i]} needs a value");
			switch (args[i])
			{
				case "--data": data = value; break;
				case "--api": api = value; break;
				case "--location":
					var parts = value.Split(',');
					if (parts.Length != 2)
						throw new ArgumentException("--location LAT,LON");
					lat = double.Parse(parts[0], CultureInfo.InvariantCulture);
					lon = double.Parse(parts[1], CultureInfo.InvariantCulture);
					break;
				default: throw new ArgumentException($"unknown option {args[i]} (--data DIR, --api URL, --location LAT,LON)");
			}
			i++;
		}
		return new TextPhoneOptions(Path.GetFullPath(data), lat, lon, api);
	}
}

/// <summary>A mistake of the user's (unknown command or target): printed, and the device goes on.</summary>
internal sealed class DeviceError(string message) : Exception(message);

public sealed partial class TextPhone
{
	/// <summary>How long the device waits for a busy app (an HTTP call) before it gives up.</summary>
	static readonly TimeSpan BusyTimeout = TimeSpan.FromSeconds(60);

	/// <summary>`wait` really waits this long at most; the phone's clock moves on the rest.</summary>
	static readonly TimeSpan RealWaitLimit = TimeSpan.FromSeconds(3);

	readonly TextReader input;
	readonly TextWriter output;
	readonly string dataDirectory;
	readonly double? latitude, longitude;
	UiContext ui;
	string lastScreen;
	DateTime waitUntil;
	TimeSpan waitSkip;

	public TextPhone(TextReader input, TextWriter output, string dataDirectory, double? latitude = null, double? longitude = null)
	{
		this.input = input;
		this.output = output;
		this.dataDirectory = Path.GetFullPath(dataDirectory);
		this.latitude = latitude;
		this.longitude = longitude;
	}

	/// <summary>Runs the app until the input ends or says `quit` (0), or the app crashes (1).</summary>
	public int Run(MauiApp app)
	{
		var previous = SynchronizationContext.Current;
		ui = new UiContext();
		SynchronizationContext.SetSynchronizationContext(ui);
		Directory.CreateDirectory(dataDirectory);
		Phone.Reset(dataDirectory, latitude, longitude, output);
		Phone.UI = ui;
		Phone.Wake = ui.Wake;
		lastScreen = null;
		waitUntil = default;
		waitSkip = TimeSpan.Zero;
		try
		{
			ui.Post(_ => Start(app), null);
			return Loop();
		}
		finally
		{
			// Phone.UI stays this context: what the ended app still posts is never run
			Phone.Wake = null;
			SynchronizationContext.SetSynchronizationContext(previous);
			output.Flush();
		}
	}

	/// <summary>What MAUI does when the app starts: the Application, its start, the main page appearing.</summary>
	static void Start(MauiApp app)
	{
		app.CreateApplication().SendStart();
	}

	void Print(string line) => output.WriteLine(line);

	int Loop()
	{
		while (true)
		{
			try
			{
				while (ui.RunOne())
				{
				}
			}
			catch (Exception e)
			{
				return Crash(e);
			}
			var question = NextQuestion();
			if (question != null)
			{
				ShowScreen(false);
				if (!Answer(question))
					return 0;
				continue;
			}
			if (ui.Operations > 0)
			{
				if (ui.WaitFor(() => ui.Operations == 0 || NextQuestion() != null, BusyTimeout))
					continue;
				Print($"!! the app stayed busy for {BusyTimeout.TotalSeconds} s");
				return 1;
			}
			if (waitUntil != default)
			{
				if (DateTime.UtcNow < waitUntil)
				{
					ui.WaitFor(() => NextQuestion() != null, waitUntil - DateTime.UtcNow);
					continue;
				}
				Phone.Skipped += waitSkip;
				waitUntil = default;
			}
			ShowScreen(false);
			ShowNotifications();
			var line = input.ReadLine();
			if (line == null)
				return 0;
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith('#'))
				continue;
			Print("> " + line);
			if (line == "quit")
				return 0;
			try
			{
				Command(line);
			}
			catch (DeviceError e)
			{
				Print("! " + e.Message);
			}
			catch (Exception e)
			{
				return Crash(e);
			}
		}
	}

	int Crash(Exception e)
	{
		Print("!! crash: " + e);
		return 1;
	}

	static Question NextQuestion()
	{
		lock (Phone.Questions)
			return Phone.Questions.FirstOrDefault();
	}

	/// <summary>Prints the question and reads its answer; false when the input ended.</summary>
	bool Answer(Question q)
	{
		var options = q.Options.Where(o => o != null).ToArray();
		var shown = options.Length > 0 ? " " + string.Join(" ", options.Select(o => $"[{o}]")) : "";
		var text = string.Join(" / ", (q.Text ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
		Print($"? {q.Kind}: {text}{shown}");
		while (true)
		{
			var line = input.ReadLine();
			if (line == null)
				return false;
			line = line.Trim();
			Print(("> " + line).TrimEnd());
			var (ok, answer) = Choose(q, line);
			if (!ok)
			{
				Print(q.Kind is "camera" or "gallery" ? $"! no such picture file: {line}" : $"! answer one of: {string.Join(", ", options)}");
				continue;
			}
			lock (Phone.Questions)
				Phone.Questions.Remove(q);
			q.Answer.TrySetResult(answer);
			return true;
		}
	}

	/// <summary>The answer a line gives: alert accept/cancel by ok/cancel or the button's text; an option's text;
	/// the prompt's text; a picture's path; an empty line cancels (null; an alert's cancel button).</summary>
	static (bool, string) Choose(Question q, string line)
	{
		var byText = q.Options.FirstOrDefault(o => o != null && string.Equals(o, line, StringComparison.OrdinalIgnoreCase));
		switch (q.Kind)
		{
			case "alert":
				var accept = q.Options.ElementAtOrDefault(0);
				var cancel = q.Options.ElementAtOrDefault(1);
				if (byText != null)
					return (true, byText);
				if (line.Equals("ok", StringComparison.OrdinalIgnoreCase) || (cancel == null && line.Length == 0))
					return (true, accept);
				if (line.Equals("cancel", StringComparison.OrdinalIgnoreCase) || line.Length == 0)
					return (true, cancel ?? accept);
				return (false, null);
			case "actionsheet":
				return byText != null || line.Length == 0 ? (true, byText) : (false, null);
			case "camera":
			case "gallery":
				if (line.Length > 0 && !File.Exists(line))
					return (false, null);
				return (true, line.Length == 0 ? null : Path.GetFullPath(line));
			default:
				return (true, line.Length == 0 ? null : line);
		}
	}

	void ShowScreen(bool always)
	{
		var screen = RenderScreen();
		if (always || screen != lastScreen)
			output.Write(screen);
		lastScreen = screen;
	}

	void ShowNotifications()
	{
		List<(int Id, DateTime At, string Text)> due;
		lock (Phone.Notifications)
		{
			// Unlike a phone, which shows a notification at its time, this device prints due
			// notifications only while idle, just before it reads the next command line, oldest
			// first, and then removes them. A notification is due when At is at or before
			// Phone.Now, so a `wait` that moves the clock past At makes it due at once.
			due = Phone.Notifications.Where(n => n.At <= Phone.Now).OrderBy(n => n.At).ToList();
			Phone.Notifications.RemoveAll(n => n.At <= Phone.Now);
		}
		foreach (var n in due)
			Print($"* notification {n.At:HH:mm}: {n.Text}");
	}

	void Command(string line)
	{
		var space = line.IndexOf(' ');
		var verb = space < 0 ? line : line[..space];
		var rest = space < 0 ? "" : line[(space + 1)..].Trim();
		switch (verb)
		{
			case "show":
				ShowScreen(true);
				break;
			case "tap":
				Tap(Find(ref rest));
				break;
			case "type":
				Type(Find(ref rest), Unquote(rest));
				break;
			case "enter":
				Input(Find(ref rest)).SendCompleted();
				break;
			case "scan":
				var focused = Shown().OfType<InputView>().FirstOrDefault(v => v.IsFocused) ?? throw new DeviceError("no entry has the focus");
				focused.Text = Unquote(rest);
				focused.SendCompleted();
				break;
			case "item":
				Item(Find(ref rest), Int(rest));
				break;
			case "refresh":
				Refresh(Find(ref rest));
				break;
			case "swipe":
				Swipe(Find(ref rest), rest);
				break;
			case "check":
				var box = Find(ref rest) as CheckBox ?? throw new DeviceError("not a check box");
				Enabled(box);
				box.IsChecked = !box.IsChecked;
				break;
			case "slide":
				var slider = Find(ref rest) as Slider ?? throw new DeviceError("not a slider");
				Enabled(slider);
				slider.Value = Number(rest);
				break;
			case "time":
				var picker = Find(ref rest) as TimePicker ?? throw new DeviceError("not a time picker");
				Enabled(picker);
				picker.Time = TimeSpan.TryParseExact(rest, @"h\:mm", CultureInfo.InvariantCulture, out var t) && t < TimeSpan.FromDays(1)
					? t : throw new DeviceError("time HH:MM");
				break;
			case "draw":
				Draw(Find(ref rest), rest);
				break;
			case "camera":
				var camera = Shown().OfType<ICameraView>().FirstOrDefault(c => c.IsDetecting) ?? throw new DeviceError("no camera is reading");
				camera.Detect(Unquote(rest));
				break;
			case "back":
				Back();
				break;
			case "network":
				Phone.SetNetwork(rest switch { "on" => true, "off" => false, _ => throw new DeviceError("network on|off") });
				break;
			case "location":
				var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
				Phone.HasLocation = rest != "none";
				if (!Phone.HasLocation)
					break;
				if (parts.Length != 2)
					throw new DeviceError("location LAT LON | none");
				Phone.Latitude = Number(parts[0]);
				Phone.Longitude = Number(parts[1]);
				break;
			case "deny":
				Phone.DeniedPermissions.Add(rest.Length > 0 ? rest : throw new DeviceError("deny PERMISSION"));
				break;
			case "allow":
				Phone.DeniedPermissions.Remove(rest);
				break;
			case "wait":
				// On a real phone time passes only as it really passes. Here `wait 600` really
				// waits RealWaitLimit (3 s) and keeps 597 s in waitSkip, which Loop adds to
				// Phone.Skipped once the real wait is over, so Phone.Now jumps ahead by the rest.
				// `wait 2` waits 2 s and skips nothing.
				var seconds = TimeSpan.FromSeconds(Number(rest));
				var real = seconds < RealWaitLimit ? seconds : RealWaitLimit;
				waitUntil = DateTime.UtcNow + real;
				waitSkip = seconds - real;
				break;
			default:
				throw new DeviceError($"unknown command: {verb} (show, tap, type, enter, scan, item, refresh, swipe, check, slide, time, draw, camera, back, network, location, deny, wait, quit)");
		}
	}

	static double Number(string text)
		=> double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : throw new DeviceError($"not a number: {text}");

	static int Int(string text)
		=> int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : throw new DeviceError($"not a number: {text}");

	static string Unquote(string text)
		=> text.Length >= 2 && text[0] == '"' && text[^1] == '"' ? text[1..^1] : text;

	static InputView Input(Element e)
	{
		var view = e as InputView ?? throw new DeviceError("not an entry");
		Enabled(view);
		return view;
	}

	static void Type(Element e, string text)
	{
		var view = Input(e);
		if (!view.IsFocused)
			view.Focus();
		view.Text = text;
	}

	static void Draw(Element e, string rest)
	{
		var surface = e as IDrawingSurface ?? throw new DeviceError("not a drawing view");
		var points = new List<Microsoft.Maui.Graphics.PointF>();
		foreach (var p in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			var xy = p.Split(',');
			if (xy.Length != 2)
				throw new DeviceError("draw TARGET x,y x,y ...");
			points.Add(new((float)Number(xy[0]), (float)Number(xy[1])));
		}
		if (points.Count == 0)
			throw new DeviceError("draw TARGET x,y x,y ...");
		surface.AddLine(points);
	}

	/// <summary>The hardware back button: the top popup's, else the top modal page's or the main page's.</summary>
	static void Back()
	{
		if (Phone.Popups.Count > 0)
		{
			var popup = Phone.Popups[^1];
			if (!popup.SendBackButtonPressed())
			{
				Phone.Popups.Remove(popup);
				popup.SendDisappearing();
			}
			return;
		}
		var app = Application.Current;
		var page = app?.TopModal ?? app?.MainPage ?? throw new DeviceError("no page");
		// On Android an unhandled back press closes the app; this device instead reports a
		// DeviceError and keeps the app running.
		if (!page.SendBackButtonPressed())
			throw new DeviceError("back: nothing to go back to (the app would close)");
	}
}
