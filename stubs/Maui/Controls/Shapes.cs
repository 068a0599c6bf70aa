// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls.Shapes, the shape a Border's stroke takes.
namespace Microsoft.Maui.Controls.Shapes;

public abstract class Shape : View
{
}

public class RoundRectangle : Shape
{
	public CornerRadius CornerRadius { get => Get<CornerRadius>(); set => Set(value); }
}
