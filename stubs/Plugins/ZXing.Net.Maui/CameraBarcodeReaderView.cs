// Stand-in of ZXing.Net.Maui (not served here): the camera view that reads barcodes. The text device's `camera TEXT`
// command holds a barcode in front of it; while it is detecting, it raises BarcodesDetected with that barcode.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.TextDevice;

namespace ZXing.Net.Maui.Controls;

public class CameraBarcodeReaderView : View, ICameraView
{
	public BarcodeReaderOptions Options { get => Get<BarcodeReaderOptions>(); set => Set(value); }

	public bool IsDetecting { get => Get(true); set => Set(value); }

	public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

	void ICameraView.Detect(string barcode)
	{
		if (IsDetecting)
			BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(new[] { new BarcodeResult { Value = barcode, Format = BarcodeFormat.Code128 } }));
	}
}

public static class AppHostBuilderExtensions
{
	public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
}
