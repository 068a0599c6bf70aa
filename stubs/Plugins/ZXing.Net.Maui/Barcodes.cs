// Stand-in of ZXing.Net.Maui (not served here): the reader's options, formats and results. Its own namespace,
// ZXing.Net.Maui, beside the real ZXing.Net package's ZXing (no file of the app uses both).
namespace ZXing.Net.Maui;

[Flags]
public enum BarcodeFormat
{
	Aztec = 1,
	Codabar = 2,
	Code39 = 4,
	Code93 = 8,
	Code128 = 16,
	DataMatrix = 32,
	Ean8 = 64,
	Ean13 = 128,
	Itf = 256,
	Pdf417 = 1024,
	QrCode = 2048,
	UpcA = 16384,
	UpcE = 32768
}

public static class BarcodeFormats
{
	public const BarcodeFormat OneDimensional = BarcodeFormat.Codabar | BarcodeFormat.Code39 | BarcodeFormat.Code93 | BarcodeFormat.Code128
		| BarcodeFormat.Ean8 | BarcodeFormat.Ean13 | BarcodeFormat.Itf | BarcodeFormat.UpcA | BarcodeFormat.UpcE;
}

public class BarcodeReaderOptions
{
	public BarcodeFormat Formats { get; set; }
	public bool Multiple { get; set; }
	public bool AutoRotate { get; set; }
	public bool TryHarder { get; set; }
}

public class BarcodeResult
{
	public string Value { get; init; }
	public BarcodeFormat Format { get; init; }
}

public class BarcodeDetectionEventArgs : EventArgs
{
	public BarcodeDetectionEventArgs(BarcodeResult[] results) { Results = results; }
	public BarcodeResult[] Results { get; }
}
