// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls' visual elements and controls (VisualElement,
// View, Label, Button, Entry, Editor, Image, CheckBox, Slider, TimePicker, ...) with the internal Send... hooks
// through which the text device acts on them.
using System.Collections.ObjectModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Primitives;

namespace Microsoft.Maui.Controls;

/// <summary>An element with navigation: a page's own, and for a view the navigation of the page it is on.</summary>
public class NavigableElement : Element
{
	INavigation navigation;

	public INavigation Navigation => navigation ??= new NavigationProxy(this);
}

public interface IAnimatable
{
}

public class VisualElement : NavigableElement, IAnimatable
{
	public VisualElement()
	{
		Triggers = new TriggerList(this);
	}

	public bool IsVisible { get => Get(true); set => Set(value); }
	public bool IsEnabled { get => Get(true); set => Set(value); }
	/// <summary>
	/// MAUI clamps Opacity to the range 0 to 1 as it is set; this stub stores any value as given,
	/// so 1.5 reads back as 1.5.
	/// </summary>
	public double Opacity { get => Get(1.0); set => Set(value); }
	public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
	public Brush Background { get => Get<Brush>(); set => Set(value); }
	public double WidthRequest { get => Get(-1.0); set => Set(value); }
	public double HeightRequest { get => Get(-1.0); set => Set(value); }
	public double MinimumHeightRequest { get => Get(-1.0); set => Set(value); }
	public double Scale { get => Get(1.0); set => Set(value); }
	public double Rotation { get => Get<double>(); set => Set(value); }
	public string StyleId { get => Get<string>(); set => Set(value); }

	/// <summary>Triggers added here are attached to this element at once.</summary>
	public IList<TriggerBase> Triggers { get; }

	public IDispatcher Dispatcher => UIDispatcher.Instance;

	/// <summary>The element that has the focus (the device's `scan` types into it).</summary>
	internal static VisualElement FocusedElement { get; private set; }

	static VisualElement() => Microsoft.Maui.TextDevice.Phone.Restarting += () => FocusedElement = null;

	public bool IsFocused { get => Get<bool>(); private set => Set(value); }

	/// <summary>Raised as the page the element is on comes into view and goes out of it (Page.SendAppearing and
	/// SendDisappearing).</summary>
	public event EventHandler Loaded;
	public event EventHandler Unloaded;

	internal void SendLoaded(bool loaded) => (loaded ? Loaded : Unloaded)?.Invoke(this, EventArgs.Empty);

	public event EventHandler<FocusEventArgs> Focused;
	public event EventHandler<FocusEventArgs> Unfocused;

	/// <summary>Takes the focus from the element that has it (Unfocused there, then Focused here).</summary>
	public bool Focus()
	{
		// MAUI returns false when the element has no platform handler to take the focus. This stub
		// always moves the focus and returns true, even for a disabled or hidden element.
		if (FocusedElement == this)
			return true;
		var previous = FocusedElement;
		FocusedElement = this;
		if (previous != null)
		{
			previous.IsFocused = false;
			previous.Unfocused?.Invoke(previous, new FocusEventArgs(previous, false));
		}
		IsFocused = true;
		Focused?.Invoke(this, new FocusEventArgs(this, true));
		return true;
	}

	sealed class TriggerList : Collection<TriggerBase>
	{
		readonly VisualElement owner;

		public TriggerList(VisualElement owner) { this.owner = owner; }

		protected override void InsertItem(int index, TriggerBase item)
		{
			base.InsertItem(index, item);
			item.Attach(owner);
		}
	}
}

public class FocusEventArgs : EventArgs
{
	public FocusEventArgs(VisualElement visualElement, bool isFocused)
	{
		VisualElement = visualElement;
		IsFocused = isFocused;
	}

	public VisualElement VisualElement { get; }
	public bool IsFocused { get; }
}

public readonly struct LayoutOptions
{
	public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
	public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
	public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
	public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
	public static readonly LayoutOptions StartAndExpand = new(LayoutAlignment.Start, true);
	public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
	public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
	public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);

	public LayoutOptions(LayoutAlignment alignment, bool expands)
	{
		Alignment = alignment;
		Expands = expands;
	}

	public LayoutAlignment Alignment { get; }
	public bool Expands { get; }
}

public class View : VisualElement
{
	public View()
	{
		GestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
	}

	public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
	public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
	public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }

	/// <summary>Children of the view in the tree, so they take its BindingContext.</summary>
	public IList<IGestureRecognizer> GestureRecognizers { get; }
}

[Flags]
public enum FontAttributes
{
	None = 0,
	Bold = 1,
	Italic = 2,
}

public class Label : View
{
	public string Text { get => Get<string>(); set => Set(value); }
	public Color TextColor { get => Get<Color>(); set => Set(value); }
	public double FontSize { get => Get<double>(); set => Set(value); }
	public string FontFamily { get => Get<string>(); set => Set(value); }
	public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
	public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
	public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
	public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
	public TextDecorations TextDecorations { get => Get<TextDecorations>(); set => Set(value); }
	public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
}

public class Button : View
{
	public string Text { get => Get<string>(); set => Set(value); }
	public Color TextColor { get => Get<Color>(); set => Set(value); }
	public string FontFamily { get => Get<string>(); set => Set(value); }
	public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
	public int CornerRadius { get => Get(-1); set => Set(value); }
	public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }
	public Thickness Padding { get => Get<Thickness>(); set => Set(value); }

	public event EventHandler Clicked;

	/// <summary>The device taps the button: Clicked, unless it is disabled.</summary>
	internal void SendClicked()
	{
		if (IsEnabled)
			Clicked?.Invoke(this, EventArgs.Empty);
	}
}

public class TextChangedEventArgs : EventArgs
{
	public TextChangedEventArgs(string oldTextValue, string newTextValue)
	{
		OldTextValue = oldTextValue;
		NewTextValue = newTextValue;
	}

	public string OldTextValue { get; }
	public string NewTextValue { get; }
}

/// <summary>Entry and Editor: text that raises TextChanged, and Completed when the user finishes.</summary>
public class InputView : View
{
	public string Text
	{
		get => Get<string>();
		set
		{
			var old = Text;
			if (old == value)
				return;
			Set(value);
			TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
		}
	}

	public Color TextColor { get => Get<Color>(); set => Set(value); }
	public string Placeholder { get => Get<string>(); set => Set(value); }
	public Color PlaceholderColor { get => Get<Color>(); set => Set(value); }
	public Keyboard Keyboard { get => Get<Keyboard>(); set => Set(value); }
	public string FontFamily { get => Get<string>(); set => Set(value); }
	public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
	public int CursorPosition { get => Get<int>(); set => Set(value); }
	public int SelectionLength { get => Get<int>(); set => Set(value); }

	public event EventHandler<TextChangedEventArgs> TextChanged;
	public event EventHandler Completed;

	/// <summary>The user finishes the text (the device's `enter`, or a scanner's return).</summary>
	internal void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);

	internal override bool IsTwoWay(string propertyName) => propertyName == nameof(Text);
}

public class Entry : InputView
{
	public bool IsPassword { get => Get<bool>(); set => Set(value); }
	public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
}

public class Editor : InputView
{
}

public class Image : View
{
	public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
}

public class BoxView : View
{
}

public class ActivityIndicator : View
{
	public bool IsRunning { get => Get<bool>(); set => Set(value); }
}

public class CheckedChangedEventArgs : EventArgs
{
	public CheckedChangedEventArgs(bool value) { Value = value; }

	public bool Value { get; }
}

public class CheckBox : View
{
	public bool IsChecked
	{
		get => Get<bool>();
		set
		{
			if (IsChecked == value)
				return;
			Set(value);
			CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
		}
	}

	public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

	internal override bool IsTwoWay(string propertyName) => propertyName == nameof(IsChecked);
}

public class ValueChangedEventArgs : EventArgs
{
	public ValueChangedEventArgs(double oldValue, double newValue)
	{
		OldValue = oldValue;
		NewValue = newValue;
	}

	public double OldValue { get; }
	public double NewValue { get; }
}

public class Slider : View
{
	/// <summary>
	/// In MAUI, changing Minimum or Maximum clamps the current Value again. In this stub only the
	/// Value setter clamps, so with Value 0.8, setting Maximum to 0.5 still leaves Value at 0.8.
	/// </summary>
	public double Minimum { get => Get<double>(); set => Set(value); }
	public double Maximum { get => Get(1.0); set => Set(value); }

	/// <summary>Kept between Minimum and Maximum; a change raises ValueChanged.</summary>
	public double Value
	{
		get => Get<double>();
		set
		{
			var old = Value;
			var clamped = Math.Min(Math.Max(value, Minimum), Maximum);
			if (old == clamped)
				return;
			Set(clamped);
			ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, clamped));
		}
	}

	public event EventHandler<ValueChangedEventArgs> ValueChanged;
}

public class TimePicker : View
{
	/// <summary>
	/// MAUI rejects a Time that is negative or of 24 hours or more. This stub stores any TimeSpan
	/// unchecked.
	/// </summary>
	public TimeSpan Time { get => Get<TimeSpan>(); set => Set(value); }
	public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
}
