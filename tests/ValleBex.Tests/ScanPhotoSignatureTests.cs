/*
 * Each test but the last drives kurt to the completion page of his first stop through
 * AtCompletion, then checks the transcript around single commands together with
 * App.CurrentDeliveryDataPackage, the delivery the app still holds when the script ends.
 * AtCompletion first meets the open picklist, closes it with the warehouse login and then taps the
 * stop again, so every script starts from a closed picklist. After finds the first time a command
 * appears in the transcript and Tail the last, which decides how a repeated command such as "tap
 * btnGoBack" is checked. The last test calls SignaturePage.CropBitmap directly on bitmaps it
 * builds itself.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using SkiaSharp;
using Xunit;
using static ValleBex.Tests.PhoneRun;

namespace ValleBex.Tests;

/// <summary>Jobs 9 (scan barcodes), 11 (photos), 13 (signature) and 20 (SignaturePage.CropBitmap), on kurt's first
/// stop (Jens Jensen: P100101 Sofa, P100102 Sofabord; 2 photos required by the sender).</summary>
public class ScanPhotoSignatureTests
{
	/// <summary>Log in as kurt, close route 0's picklist with the warehouse admin, open Jens Jensen's completion page.</summary>
	static string[] AtCompletion(params string[] more) => LogIn("kurt", "kurt123", new[]
	{
		"item RouteListView 0", "tap \"Jens Jensen\"", "Ok",
		"tap btnComplete", "type txtLogin lager", "type txtPassword lager123", "tap btnConfirm",
		"tap \"Jens Jensen\"", "tap btnCompleteDelivery",
	}.Concat(more).ToArray());

	[Fact]
	public async Task Scanned_and_camera_read_barcodes_are_checked_an_unknown_one_is_not_found_and_leaving_unscanned_asks()
	{
		await using var run = await PhoneRun.StartAsync();

		// The unknown X999 only shows "not found". Leaving with one package unscanned raises the
		// missing-scans alert, and "Annullér" dismisses it so the page stays open.
		var screen = run.Run(AtCompletion(
			"tap scanBarcode", "scan P100101", "scan X999", "tap btnGoBack", "Annullér",
			"check chkUseExternalScanner", "camera p100102", "tap btnGoBack"));

		Assert.Contains("[0] \"P100101\" | approved_circle", After(screen, "scan P100101"));
		Assert.Contains("[1] \"P100102\" | not_approved_circle", After(screen, "scan P100101"));
		Assert.Contains("Label notFoundText: \"STREGKODE IKKE FUNDET\"", After(screen, "scan X999"));
		Assert.Contains("? alert: Manglende skanninger", After(screen, "tap btnGoBack"));
		var camera = After(screen, "camera p100102");
		// "camera p100102" is lowercase yet checks P100102, so barcodes match without regard to
		// case; a later test relies on the same for "scan p100101".
		Assert.Contains("[1] \"P100102\" | approved_circle", camera);
		Assert.DoesNotContain("STREGKODE IKKE FUNDET", camera);
		var back = Tail(screen, "> tap btnGoBack");
		// With both packages checked, going back raises no alert and marks the scan step approved.
		Assert.DoesNotContain("? alert", back);
		Assert.Contains("Image imgScanBarcodes: approved_circle", back);
	}

	[Fact]
	public async Task A_manual_barcode_is_taken_only_when_it_matches_and_a_damage_photo_is_counted_in_the_signature_text()
	{
		await using var run = await PhoneRun.StartAsync();

		// A manual barcode counts only when confirmed with OK: cancelling or going back leaves
		// P100101 unchecked, and typing another package's code keeps OK disabled.
		var screen = run.Run(AtCompletion(
			"tap scanBarcode",
			"tap \"P100101\"", "Manuel stregkode", "type txtBarcode p100101", "tap btnCancel",
			"tap \"P100101\"", "Manuel stregkode", "type txtBarcode p100101", "type txtBarcode p10010", "back",
			"tap \"P100102\"", "Manuel stregkode", "type txtBarcode P100101", "type txtBarcode p100102", "tap btnOK",
			"tap \"P100101\"", "Emb. defekt", PhoneRun.Picture("skade.jpg"), "tap \"P100101\"", "Annullér", "tap \"P100102\"", "Annullér",
			"tap btnGoBack", "OK", "tap getSignature", "Ja"));

		// After matches the first "Manuel stregkode", so this checks the dialog before anything
		// was typed.
		Assert.Contains("Button btnOK: \"OK\" [disabled]", After(screen, "Manuel stregkode"));
		Assert.Contains("[0] \"P100101\" | not_approved_circle", After(screen, "tap btnCancel"));
		Assert.Contains("[0] \"P100101\" | not_approved_circle", After(screen, "back"));
		Assert.Contains("Button btnOK: \"OK\" [disabled]", After(screen, "type txtBarcode P100101"));
		Assert.Contains("Button btnOK: \"OK\"\n", After(screen, "type txtBarcode p100102"));
		Assert.Contains("[1] \"P100102\" | approved_circle", After(screen, "tap btnOK"));
		// Once a package has a damage photo or a manual barcode, its action sheet offers to remove
		// that instead of adding it.
		Assert.Contains("? actionsheet: P100101 [Fjern defekt emb. billede] [Manuel stregkode]", screen);
		Assert.Contains("? actionsheet: P100102 [Emb. defekt] [Fjern manuel stregkode]", screen);
		Assert.Contains("Label lblSignFor: \"Modtagelse af 1 pakke, heraf 1 med synlige skader\"", After(screen, "Ja"));
	}

	[Fact]
	public async Task A_newly_scanned_barcode_drops_the_signature_and_an_already_scanned_one_keeps_it()
	{
		await using var run = await PhoneRun.StartAsync();

		// Scanning P100101 again as p100101 changes nothing and keeps the signature. Scanning
		// P100102 for the first time clears it, so the signature must be given again once the set
		// of scanned packages grows.
		var screen = run.Run(AtCompletion(
			"tap scanBarcode", "scan P100101", "tap btnGoBack", "OK",
			"tap getSignature", "Ja", "draw MainSignaturePad 10,10 50,50", "type txtPrintedSignature Jens", "tap btnGoBack",
			"tap scanBarcode", "scan p100101", "tap btnGoBack", "OK", "show",
			"tap scanBarcode", "scan P100102", "tap btnGoBack"));

		Assert.Contains("Image imgSignature: approved_circle", After(screen, "show"));
		Assert.Contains("Image imgSignature: not_approved_circle", Tail(screen, "> tap btnGoBack"));
	}

	[Fact]
	public async Task Taken_and_picked_photos_are_counted_against_the_required_and_a_tapped_one_can_be_deleted()
	{
		await using var run = await PhoneRun.StartAsync();
		var taken = PhoneRun.Picture("taget.jpg");
		var picked = PhoneRun.Picture("valgt.jpg");

		// Event 1 uses the sender's two required photos. The second take is answered with an empty
		// path, which adds nothing, so the count stays at 1 until the picked photo makes it 2.
		var screen = run.Run(AtCompletion(
			"tap selectEvent", "item eventList 1", "tap btnGoBack", "tap takePictures",
			"tap btnTakePhoto", taken, "tap btnTakePhoto", "", "tap btnPickPhoto", picked,
			"tap \"(picture)\"#2", "tap btnDelete", "OK", "tap btnGoBack"));

		Assert.Contains("Label lblRequiredPhotos: \"0 ud af 2 påkrævede antal billeder\"", After(screen, "tap takePictures"));
		Assert.Contains("Label lblRequiredPhotos: \"1 ud af 2 påkrævede antal billeder\"", After(screen, taken));
		var both = After(screen, picked);
		Assert.Equal(2, both.Split("Image: (picture)").Length - 1);
		Assert.Contains("Label lblRequiredPhotos: \"2 ud af 2 påkrævede antal billeder\"", both);
		Assert.Contains("== ShowPhotoPage ==", After(screen, "tap \"(picture)\"#2"));
		Assert.Contains("? alert: Slet? / Slet billede?", After(screen, "tap btnDelete"));
		Assert.Contains("Label lblRequiredPhotos: \"1 ud af 2 påkrævede antal billeder\"", After(screen, "OK"));
		Assert.Contains("Image imgTakePhotos: approved_circle", Tail(screen, "> tap btnGoBack"));
		// Deleting the second picture removed the taken photo and left only the picked one on the
		// delivery.
		Assert.Equal(picked, Assert.Single(App.CurrentDeliveryDataPackage.Photos).FullPath);
	}

	[Fact]
	public async Task The_required_photo_count_is_one_for_an_event_without_sender_photos_and_hidden_when_none_is_required()
	{
		await using var run = await PhoneRun.StartAsync();

		// Event 0 requires no photo, so the label is absent. Event 2 has no sender photos and
		// requires one.
		var screen = run.Run(AtCompletion(
			"tap selectEvent", "item eventList 0", "tap btnGoBack", "tap takePictures", "tap btnGoBack",
			"tap selectEvent", "item eventList 2", "tap btnGoBack", "show", "tap takePictures"));

		// Splitting on the command gives the text before the first tap, then the text after each
		// of the two taps.
		var pages = screen.Split("> tap takePictures");
		Assert.DoesNotContain("lblRequiredPhotos", pages[1]);
		Assert.Contains("Label lblRequiredPhotos: \"0 ud af 1 påkrævede antal billeder\"", pages[2]);
	}

	[Fact]
	public async Task Back_with_a_drawing_and_a_name_saves_the_signature_and_the_position_and_Nulstil_clears()
	{
		await using var run = await PhoneRun.StartAsync();

		// The scans after "Nej" check both packages. The reset clears name and drawing, a drawing
		// without a name is refused, and a named signature is refused while location is denied,
		// then saved once a position arrives.
		var screen = run.Run(AtCompletion(
			"tap getComment", "type txtComment Stel ridset {bag}", "tap btnGoBack",
			"tap getSignature", "Nej", "scan P100101", "scan P100102", "tap btnGoBack",
			"draw MainSignaturePad 10,10 50,50 80,20", "type txtPrintedSignature Jens Jensen", "tap btnResetPrintedSignature",
			"draw MainSignaturePad 10,10 60,40", "back", "OK",
			"type txtPrintedSignature Jens Jensen", "deny LocationWhenInUse", "back", "OK", "allow LocationWhenInUse",
			"location 56.1 10.2", "back"));

		// Two line breaks separate the package count from the comment, and the braces in the
		// comment come through as typed.
		Assert.Contains("Label lblSignFor: \"Modtagelse af 2 pakker, uden synlige skader\r\n\r\nStel ridset {bag}\"", screen);
		Assert.Contains("? alert: Fejl", screen);
		var reset = After(screen, "tap btnResetPrintedSignature");
		Assert.Contains("Entry txtPrintedSignature: \"\" (Indtast modtager navn)", reset);
		Assert.Contains("DrawingView MainSignaturePad: 0 lines", reset);
		Assert.Contains("? alert: Modtagernavn mangler", screen);
		Assert.Contains("Image imgSignature: approved_circle", Tail(screen, "> back"));
		// The signature is saved as a JPEG in the cache folder, named after the delivery D1001.
		var signatureFile = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "D1001Signature.jpeg");
		Assert.True(new FileInfo(signatureFile).Length > 0);
		var package = App.CurrentDeliveryDataPackage;
		Assert.Equal("Jens Jensen", package.SignatureName);
		Assert.Equal(signatureFile, Assert.IsType<FileImageSource>(package.Signature.Source).File);
		// The position is held as text and may use a decimal comma, so it is normalised before
		// parsing.
		Assert.Equal(56.1, double.Parse(package.Latitude.Replace(',', '.'), CultureInfo.InvariantCulture));
		Assert.Equal(10.2, double.Parse(package.Longitude.Replace(',', '.'), CultureInfo.InvariantCulture));
	}

	[Fact]
	public void CropBitmap_cuts_a_bitmap_to_its_non_transparent_pixels()
	{
		// The two coloured pixels span x 2 to 6 and y 3 to 5, so the crop is 5 by 3, with red at
		// its top-left and blue at (4, 2), while the top-right stays transparent.
		using var bitmap = new SKBitmap(10, 8);
		bitmap.Erase(SKColors.Transparent);
		bitmap.SetPixel(2, 3, SKColors.Red);
		bitmap.SetPixel(6, 5, SKColors.Blue);

		using var cropped = SignaturePage.CropBitmap(bitmap);
		using var blank = new SKBitmap(4, 4);
		blank.Erase(SKColors.Transparent);
		// A bitmap with no visible pixel still crops to 1 by 1, not to nothing.
		using var empty = SignaturePage.CropBitmap(blank);

		Assert.Equal((5, 3), (cropped.Width, cropped.Height));
		Assert.Equal(SKColors.Red, cropped.GetPixel(0, 0));
		Assert.Equal(SKColors.Blue, cropped.GetPixel(4, 2));
		Assert.Equal(0, cropped.GetPixel(4, 0).Alpha);
		Assert.Equal((1, 1), (empty.Width, empty.Height));
	}
}
