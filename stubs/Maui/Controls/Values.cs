// Stand-in of .NET MAUI (not served here): the values of namespace Microsoft.Maui that the pages set
// (Thickness, GridLength, CornerRadius, Keyboard, Easing and the text, swipe and scroll enums).
namespace Microsoft.Maui;

public readonly struct Thickness
{
	public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
	public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

	public Thickness(double left, double top, double right, double bottom)
	{
		Left = left;
		Top = top;
		Right = right;
		Bottom = bottom;
	}

	public double Left { get; }
	public double Top { get; }
	public double Right { get; }
	public double Bottom { get; }
}

public readonly struct CornerRadius
{
	public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }

	public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
	{
		TopLeft = topLeft;
		TopRight = topRight;
		BottomLeft = bottomLeft;
		BottomRight = bottomRight;
	}

	public double TopLeft { get; }
	public double TopRight { get; }
	public double BottomLeft { get; }
	public double BottomRight { get; }
}

public enum GridUnitType
{
	Absolute,
	Star,
	Auto,
}

public readonly struct GridLength
{
	public static readonly GridLength Auto = new(1, GridUnitType.Auto);
	public static readonly GridLength Star = new(1, GridUnitType.Star);

	public GridLength(double value) : this(value, GridUnitType.Absolute) { }

	/// <summary>
	/// Unlike MAUI, whose constructor throws ArgumentException for a negative or NaN value, this
	/// stub keeps any value it is given, unchecked.
	/// </summary>
	public GridLength(double value, GridUnitType type)
	{
		Value = value;
		GridUnitType = type;
	}

	public double Value { get; }
	public GridUnitType GridUnitType { get; }
}

public enum TextAlignment
{
	Start,
	Center,
	End,
	Justify,
}

public enum LineBreakMode
{
	NoWrap,
	WordWrap,
	CharacterWrap,
	HeadTruncation,
	TailTruncation,
	MiddleTruncation,
}

[Flags]
public enum TextDecorations
{
	None = 0,
	Underline = 1,
	Strikethrough = 2,
}

[Flags]
public enum SwipeDirection
{
	Right = 1,
	Left = 2,
	Up = 4,
	Down = 8,
}

public enum FlyoutBehavior
{
	Disabled,
	Flyout,
	Locked,
}

public enum ScrollBarVisibility
{
	Default,
	Always,
	Never,
}

/// <summary>The soft keyboard an entry asks for (XAML names them: Keyboard="Numeric").</summary>
public class Keyboard
{
	Keyboard(string name) { Name = name; }

	internal string Name { get; }

	public static Keyboard Text { get; } = new(nameof(Text));
	public static Keyboard Numeric { get; } = new(nameof(Numeric));
	public static Keyboard Email { get; } = new(nameof(Email));
}

/// <summary>An animation's easing; nothing is drawn here, so it is only named.</summary>
public class Easing
{
	Easing(string name) { Name = name; }

	internal string Name { get; }

	public static readonly Easing SinIn = new(nameof(SinIn));
	public static readonly Easing SinOut = new(nameof(SinOut));
	public static readonly Easing SinInOut = new(nameof(SinInOut));
	public static readonly Easing CubicIn = new(nameof(CubicIn));
}
