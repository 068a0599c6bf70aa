// Stand-in of the platform half of Microsoft.Maui.Graphics' PlatformImage, which the package has for phones but not for
// Linux (there it cannot downsize or encode): the same type, with SkiaSharp inside. Linked into the app (see
// src/ValleBex.csproj), so the compiler takes it over the package's copy. FromStream, Width, Height, Downsize and Save
// (which the package's AsStream/AsBytes call) work; the rest of IImage throws NotSupportedException.
using SkiaSharp;

namespace Microsoft.Maui.Graphics.Platform;

public class PlatformImage : IImage
{
	readonly SKBitmap bitmap;

	PlatformImage(SKBitmap bitmap) { this.bitmap = bitmap; }

	public static IImage FromStream(Stream stream, ImageFormat format = ImageFormat.Png)
		=> new PlatformImage(SKBitmap.Decode(stream) ?? throw new ArgumentException("The stream holds no image that can be decoded.", nameof(stream)));

	public float Width => bitmap.Width;

	public float Height => bitmap.Height;

	public IImage Downsize(float maxWidthOrHeight, bool disposeOriginal = false) => Downsize(maxWidthOrHeight, maxWidthOrHeight, disposeOriginal);

	/// <summary>Scales the image down, keeping its aspect, to fit within maxWidth x maxHeight (a smaller one keeps its size).</summary>
	public IImage Downsize(float maxWidth, float maxHeight, bool disposeOriginal = false)
	{
		var scale = Math.Min(1f, Math.Min(maxWidth / Width, maxHeight / Height));
		var info = bitmap.Info.WithSize(Math.Max(1, (int)Math.Round(Width * scale)), Math.Max(1, (int)Math.Round(Height * scale)));
		var resized = bitmap.Resize(info, new SKSamplingOptions(SKCubicResampler.Mitchell));
		if (disposeOriginal)
			Dispose();
		return new PlatformImage(resized);
	}

	/// <summary>Encodes the image as PNG or JPEG; quality runs from 0 to 1.</summary>
	public void Save(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
	{
		var encoding = format switch
		{
			ImageFormat.Png => SKEncodedImageFormat.Png,
			ImageFormat.Jpeg => SKEncodedImageFormat.Jpeg,
			_ => throw new NotSupportedException($"PlatformImage cannot encode {format} here.")
		};
		using var data = bitmap.Encode(encoding, (int)Math.Round(Math.Clamp(quality, 0, 1) * 100));
		data.SaveTo(stream);
	}

	public Task SaveAsync(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
	{
		Save(stream, format, quality);
		return Task.CompletedTask;
	}

	public void Dispose() => bitmap.Dispose();

	public IImage Resize(float width, float height, ResizeMode resizeMode = ResizeMode.Fit, bool disposeOriginal = false)
		=> throw new NotSupportedException();

	public IImage ToPlatformImage() => throw new NotSupportedException();

	public void Draw(ICanvas canvas, RectF dirtyRect) => throw new NotSupportedException();
}
