// Stand-in of CommunityToolkit.Maui (not served here): a line of a DrawingView.
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core;

public interface IDrawingLine
{
	ObservableCollection<PointF> Points { get; }
}
