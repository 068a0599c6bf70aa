// Stand-in of MAUI Essentials' Microsoft.Maui.Media (not served for plain .NET): MediaPicker asks the text device's user
// for a picture file (an empty answer cancels), and Screenshot paints the screen with SkiaSharp: white, with the lines
// drawn on the drawing surfaces (the toolkit's DrawingView) of the shown page and its popups.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.TextDevice;
using SkiaSharp;
using PointF = Microsoft.Maui.Graphics.PointF;

namespace Microsoft.Maui.Media;

public class MediaPickerOptions
{
	public string Title { get; set; }
}

public static class MediaPicker
{
	public static async Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
	{
		await Permissions.EnsureGrantedAsync<Permissions.Camera>();
		return await Picture("camera", options?.Title ?? "take a picture");
	}

	public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Picture("gallery", options?.Title ?? "pick a picture");

	static async Task<FileResult> Picture(string kind, string text)
	{
		var path = (await Phone.Ask(kind, text))?.Trim();
		return string.IsNullOrEmpty(path) ? null : new FileResult(path);
	}
}

public enum ScreenshotFormat
{
	Png,
	Jpeg
}

public interface IScreenshotResult
{
	Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100);
}

public interface IScreenshot
{
	Task<IScreenshotResult> CaptureAsync();
}

public static class Screenshot
{
	public static IScreenshot Default { get; } = new PhoneScreenshot();

	sealed class PhoneScreenshot : IScreenshot
	{
		public Task<IScreenshotResult> CaptureAsync()
		{
			var shown = new List<Element>();
			if (Application.Current?.CurrentPage is Page page)
				shown.Add(page);
			shown.AddRange(Phone.Popups);
			var lines = shown.SelectMany(Surfaces).SelectMany(s => s.LinePoints).Select(l => l.ToArray()).ToList();
			return Task.FromResult<IScreenshotResult>(new Result(lines));
		}

		static IEnumerable<IDrawingSurface> Surfaces(Element element)
			=> (element is IDrawingSurface surface ? new[] { surface } : Enumerable.Empty<IDrawingSurface>())
				.Concat(element.Children.SelectMany(Surfaces));
	}

	/// <summary>A phone screen of 480 x 800 (larger when a line reaches further), white, the lines in black.</summary>
	sealed class Result : IScreenshotResult
	{
		readonly List<PointF[]> lines;

		public Result(List<PointF[]> lines) { this.lines = lines; }

		public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100)
		{
			var points = lines.SelectMany(l => l).ToList();
			var width = Math.Max(480, (int)Math.Ceiling(points.Select(p => p.X).DefaultIfEmpty().Max()) + 10);
			var height = Math.Max(800, (int)Math.Ceiling(points.Select(p => p.Y).DefaultIfEmpty().Max()) + 10);
			using var bitmap = new SKBitmap(width, height);
			using (var canvas = new SKCanvas(bitmap))
			using (var paint = new SKPaint { Color = SKColors.Black, StrokeWidth = 3, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round })
			{
				canvas.Clear(SKColors.White);
				foreach (var line in lines)
				{
					if (line.Length == 1)
						canvas.DrawPoint(line[0].X, line[0].Y, paint);
					for (var i = 1; i < line.Length; i++)
						canvas.DrawLine(line[i - 1].X, line[i - 1].Y, line[i].X, line[i].Y, paint);
				}
			}
			using var data = bitmap.Encode(format == ScreenshotFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality);
			return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
		}
	}
}
