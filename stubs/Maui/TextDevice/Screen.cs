// Stand-in of the phone that MAUI runs on (the text device): what its screen shows, and how a user's finger finds
// and acts on what is shown (by x:Name or by shown text).
using System.Globalization;
using System.Text;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.TextDevice;

public sealed partial class TextPhone
{
	/// <summary>The page on the screen: the top modal page, else the main page's current page.</summary>
	static Page ShownPage()
		=> Application.Current?.CurrentPage;

	/// <summary>What the finger reaches: the top popup, else the page.</summary>
	static Element ActiveRoot() => Phone.Popups.Count > 0 ? Phone.Popups[^1] : ShownPage();

	/// <summary>The visible elements of the active root, in tree order.</summary>
	static IEnumerable<Element> Shown() => ActiveRoot() is Element root ? Visible(root) : Enumerable.Empty<Element>();

	static IEnumerable<Element> Visible(Element e)
	{
		if (e is VisualElement { IsVisible: false })
			yield break;
		yield return e;
		foreach (var c in e.Children.ToList())
			foreach (var d in Visible(c))
				yield return d;
	}

	string RenderScreen()
	{
		var text = new StringBuilder();
		var page = ShownPage();
		if (page == null)
			return "== (no page) ==\n";
		Render(text, "== ", page);
		if (Phone.Popups.Count > 0)
			Render(text, "== popup ", Phone.Popups[^1]);
		return text.ToString();
	}

	static void Render(StringBuilder text, string head, Page page)
	{
		text.Append(head).Append(page.GetType().Name);
		if (!string.IsNullOrEmpty(page.Title))
			text.Append(" \"").Append(page.Title).Append('"');
		text.Append(" ==\n");
		foreach (var c in page.Children.ToList())
			RenderTree(text, c);
	}

	static void RenderTree(StringBuilder text, Element e)
	{
		if (e is VisualElement { IsVisible: false })
			return;
		var items = Items(e);
		if (items != null)
		{
			text.Append(Kind(e)).Append(": ").Append(items.Count).Append(items.Count == 1 ? " item" : " items");
			if (e is ListView { IsRefreshing: true })
				text.Append(" [refreshing]");
			text.Append('\n');
			for (var i = 0; i < items.Count; i++)
			{
				var texts = Visible(items[i]).Select(Value).Where(v => v != null);
				text.Append(("  [" + i + "] " + string.Join(" | ", texts)).TrimEnd()).Append('\n');
			}
			return;
		}
		var value = Value(e);
		if (value != null)
		{
			text.Append(Kind(e)).Append(": ").Append(value);
			if (e is VisualElement v && (e is InputView || e is Button || e is CheckBox) && !IsEnabled(v))
				text.Append(" [disabled]");
			text.Append('\n');
		}
		foreach (var c in e.Children.ToList())
			RenderTree(text, c);
	}

	static string Kind(Element e) => e.Name == null ? e.GetType().Name : e.GetType().Name + " " + e.Name;

	static string Quote(string s) => "\"" + s + "\"";

	/// <summary>What an element shows, or null when it shows nothing of its own.</summary>
	static string Value(Element e)
	{
		switch (e)
		{
			case Label l:
				return string.IsNullOrEmpty(l.Text) ? null : Quote(l.Text);
			case Button b:
				return Quote(b.Text ?? "") + (b.ImageSource is FileImageSource icon && string.IsNullOrEmpty(b.Text) ? $" ({icon.File})" : "");
			case InputView input:
				var shown = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text ?? "";
				return Quote(shown)
					+ (string.IsNullOrEmpty(input.Placeholder) ? "" : $" ({input.Placeholder})")
					+ (input.IsFocused ? " [focused]" : "");
			case CheckBox c:
				return c.IsChecked ? "[x]" : "[ ]";
			case Image { Source: not null } image:
				return image.Source is FileImageSource f ? f.File : "(picture)";
			case Slider s:
				return s.Value.ToString(CultureInfo.InvariantCulture);
			case TimePicker t:
				return t.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
			case ActivityIndicator { IsRunning: true }:
				return "running";
			case ICameraView camera:
				return camera.IsDetecting ? "reading" : "off";
			case IDrawingSurface drawing:
				var n = drawing.LinePoints.Count();
				return n == 1 ? "1 line" : $"{n} lines";
			default:
				return null;
		}
	}

	/// <summary>The item views of a list (ListView, or a layout with BindableLayout.ItemsSource), or null.</summary>
	static IReadOnlyList<Element> Items(Element e) => e switch
	{
		ListView list => list.ItemViews,
		Layout layout when BindableLayout.GetItemsSource(layout) != null => layout.Children.ToList(),
		_ => null,
	};

	/// <summary>The list whose item view the element is (with its index), or null.</summary>
	static Element ListOf(Element e, out int index)
	{
		index = e.Parent is Element list && Items(list) is { } items ? items.ToList().IndexOf(e) : -1;
		return index >= 0 ? e.Parent : null;
	}

	static bool IsEnabled(VisualElement v)
	{
		for (Element e = v; e != null; e = e.Parent)
			if (e is VisualElement { IsEnabled: false })
				return false;
		return true;
	}

	static void Enabled(VisualElement v)
	{
		// A disabled control throws here, so the command fails with a printed "! ... is disabled"
		// and the device goes on to the next line. On a real MAUI phone a touch on a disabled
		// control is simply ignored.
		if (!IsEnabled(v))
			throw new DeviceError($"{Kind(v)} is disabled");
	}

	/// <summary>The text a target in quotes matches.</summary>
	static string TextOf(Element e) => e switch
	{
		Label l => l.Text,
		Button b => b.Text,
		InputView i => string.IsNullOrEmpty(i.Text) ? i.Placeholder : i.Text,
		Image { Source: not null } image => image.Source is FileImageSource f ? f.File : "(picture)",
		_ => null,
	};

	/// <summary>Reads a target (name, name#n, "text", "text"#n) off the front of rest and finds it on the screen.</summary>
	static Element Find(ref string rest)
	{
		string key;
		var quoted = rest.StartsWith('"');
		int end;
		if (quoted)
		{
			end = rest.IndexOf('"', 1);
			if (end < 0)
				throw new DeviceError("a target's text needs its closing quote");
			key = rest[1..end];
			end++;
		}
		else
		{
			end = rest.IndexOf(' ');
			if (end < 0)
				end = rest.Length;
			key = rest[..end];
			var hash = key.LastIndexOf('#');
			if (hash > 0)
			{
				end = hash;
				key = key[..hash];
			}
		}
		if (key.Length == 0)
			throw new DeviceError("which target?");
		rest = rest[end..].TrimStart();
		var nth = 1;
		if (rest.StartsWith('#'))
		{
			var stop = rest.IndexOf(' ');
			if (stop < 0)
				stop = rest.Length;
			if (!int.TryParse(rest[1..stop], out nth) || nth < 1)
				throw new DeviceError("#n counts from 1");
			rest = rest[stop..].TrimStart();
		}
		var shown = Shown().ToList();
		List<Element> found;
		if (quoted)
		{
			found = shown.Where(e => TextOf(e) == key).ToList();
			if (found.Count == 0)
				found = shown.Where(e => string.Equals(TextOf(e), key, StringComparison.OrdinalIgnoreCase)).ToList();
			if (found.Count == 0)
				found = shown.Where(e => TextOf(e)?.Contains(key, StringComparison.OrdinalIgnoreCase) == true).ToList();
		}
		else
			found = shown.Where(e => e.Name == key).ToList();
		if (found.Count == 0)
			throw new DeviceError($"not on the screen: {(quoted ? Quote(key) : key)}");
		if (nth > found.Count)
			throw new DeviceError($"only {found.Count} of {(quoted ? Quote(key) : key)} on the screen");
		return found[nth - 1];
	}

	/// <summary>The view that holds a gesture recognizer.</summary>
	static View Holder(GestureRecognizer recognizer)
		=> recognizer.Parent as View ?? throw new DeviceError("the gesture's view is not on the screen");

	/// <summary>A tap: on the element or its nearest ancestor that reacts (button, tap gesture, entry, check box, list item).</summary>
	static void Tap(Element target)
	{
		if (target is TapGestureRecognizer recognizer)
		{
			var holder = Holder(recognizer);
			Enabled(holder);
			recognizer.SendTapped(holder);
			return;
		}
		for (var e = target; e != null && e is not Page; e = e.Parent)
		{
			switch (e)
			{
				case Button b:
					Enabled(b);
					b.SendClicked();
					return;
				case InputView input:
					Enabled(input);
					input.Focus();
					return;
				case CheckBox c:
					Enabled(c);
					c.IsChecked = !c.IsChecked;
					return;
			}
			if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps)
			{
				Enabled(v);
				foreach (var t in taps)
					t.SendTapped(v);
				return;
			}
			if (ListOf(e, out var index) is Element list)
			{
				Item(list, index);
				return;
			}
		}
		throw new DeviceError($"nothing reacts to a tap on {Kind(target)}");
	}

	/// <summary>Taps a list's n-th item (from 0): ListView's ItemTapped, or the item view of a bindable layout.</summary>
	static void Item(Element list, int index)
	{
		var items = Items(list) ?? throw new DeviceError($"{Kind(list)} is not a list");
		if (index < 0 || index >= items.Count)
			throw new DeviceError($"{Kind(list)} has {items.Count} items (from 0)");
		if (list is ListView listView)
		{
			Enabled(listView);
			listView.SendItemTapped(index);
			return;
		}
		// In this stub, tapping an item of a bindable layout taps the first visible Button or
		// tap-gesture view inside it, in tree order, rather than whatever lies under the finger as
		// on a real screen. An item that has neither gives a DeviceError.
		var reacting = Visible(items[index]).FirstOrDefault(e => e is Button
			|| e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
		Tap(reacting ?? throw new DeviceError($"nothing reacts to a tap on item {index}"));
	}

	static void Refresh(Element target)
	{
		var list = target as ListView ?? throw new DeviceError($"{Kind(target)} is not a list view");
		if (!list.IsPullToRefreshEnabled)
			throw new DeviceError($"{Kind(list)} cannot be pulled to refresh");
		list.SendRefresh();
	}

	static void Swipe(Element target, string rest)
	{
		var direction = rest.Trim() switch
		{
			"left" => SwipeDirection.Left,
			"right" => SwipeDirection.Right,
			"up" => SwipeDirection.Up,
			"down" => SwipeDirection.Down,
			_ => throw new DeviceError("swipe TARGET left|right"),
		};
		if (target is SwipeGestureRecognizer named)
		{
			named.SendSwiped(Holder(named), direction);
			return;
		}
		for (var e = target; e != null; e = e.Parent)
		{
			var swipes = e is View v ? v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(s => s.Direction.HasFlag(direction)).ToList() : null;
			if (swipes is { Count: > 0 })
			{
				foreach (var s in swipes)
					s.SendSwiped((View)e, direction);
				return;
			}
		}
		throw new DeviceError($"nothing reacts to a swipe {rest} on {Kind(target)}");
	}
}
