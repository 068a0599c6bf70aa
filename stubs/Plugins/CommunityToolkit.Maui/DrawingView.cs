// Stand-in of CommunityToolkit.Maui (not served here): the DrawingView that the signature page signs on. The text
// device's `draw` command adds a line; Screenshot paints the lines.
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.TextDevice;

namespace CommunityToolkit.Maui.Views;

public class DrawingLine : IDrawingLine
{
	public ObservableCollection<PointF> Points { get; set; } = new();
}

public class DrawingView : View, IDrawingSurface
{
	public DrawingView() { Lines = new(); }

	public ObservableCollection<IDrawingLine> Lines { get => Get<ObservableCollection<IDrawingLine>>(); set => Set(value); }

	public Color LineColor { get => Get(Colors.Black); set => Set(value); }

	public float LineWidth { get => Get(5f); set => Set(value); }

	/// <summary>Whether a new line is added to the others; when false it takes their place.</summary>
	public bool IsMultiLineModeEnabled { get => Get(false); set => Set(value); }

	public bool ShouldClearOnFinish { get => Get(false); set => Set(value); }

	public void Clear() => Lines.Clear();

	/// <summary>A finger's line, from the text device's `draw` command.</summary>
	void IDrawingSurface.AddLine(IReadOnlyList<PointF> points)
	{
		if (!IsMultiLineModeEnabled)
			Lines.Clear();
		Lines.Add(new DrawingLine { Points = new ObservableCollection<PointF>(points) });
		if (ShouldClearOnFinish)
			Lines.Clear();
	}

	IEnumerable<IReadOnlyList<PointF>> IDrawingSurface.LinePoints => Lines.Select(l => l.Points);
}
