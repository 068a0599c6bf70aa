// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Primitives.LayoutAlignment, what LayoutOptions hold.
namespace Microsoft.Maui.Primitives;

public enum LayoutAlignment
{
	Start,
	Center,
	End,
	Fill,
}
