// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Layouts.AbsoluteLayoutFlags (AbsoluteLayout.LayoutFlags).
namespace Microsoft.Maui.Layouts;

[Flags]
public enum AbsoluteLayoutFlags
{
	None = 0,
	XProportional = 1,
	YProportional = 2,
	WidthProportional = 4,
	HeightProportional = 8,
	PositionProportional = XProportional | YProportional,
	SizeProportional = WidthProportional | HeightProportional,
	All = ~0,
}
