/*
 * Lets a driver mark the parcels of the current delivery as scanned, reading barcodes either from
 * the ZXing camera view or from a text entry that an external scanner types into. Both paths end
 * in CompleteScan, which matches the code case-insensitively against
 * App.CurrentDeliveryDataPackage.ScannedBarcodes, sets IsScanned, clears the stored signature when
 * a parcel becomes newly scanned, and vibrates. Tapping a parcel opens an action sheet for defect
 * photos and manual registration. Leaving the page warns about unscanned parcels, raises
 * BarcodesScanned and pops the page, while the external-scanner checkbox, persisted in Settings,
 * decides which input controls are shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ValleBex.Data;
using ValleBex.Model;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Mopups.Services;
using Plugin.Media;
using ZXing.Net.Maui;
using Device = Microsoft.Maui.Controls.Device;

namespace ValleBex;

public partial class BarcodeScanPage : ContentPage
{
    /// <summary>
    /// Raised by btnGoBack_Clicked just before navigating back, only when the package has a barcode
    /// list and the user did not cancel; the args carry no data, so subscribers read the shared
    /// package themselves.
    /// </summary>
    public event EventHandler<BarcodesScannedEventargs> BarcodesScanned;

    protected virtual void OnBarcodesScanned(BarcodesScannedEventargs e)
    {
        BarcodesScanned?.Invoke(this, e);
    }
    /// <summary>
    /// Holds the lower-cased last handled barcode, so a camera re-reading the same label does not
    /// process it a second time; it starts empty.
    /// </summary>
    private string _lastScannedBarcode = string.Empty;
    /// <summary>
    /// The player and its stream are kept in fields so the previous beep can be disposed before a
    /// new one is created.
    /// </summary>
    private Plugin.Maui.Audio.IAudioPlayer player;
    private Stream beepStream;

    public BarcodeScanPage()
    {
        this.InitializeComponent();

        // For DeliveryType 3 every parcel is marked scanned before the list is bound.
        if (App.CurrentDeliveryDataPackage.RouteStop.DeliveryType == 3) 
        {
            foreach (var colli in App.CurrentDeliveryDataPackage.ScannedBarcodes)
            {
                colli.IsScanned = true;
            }
        }
        // Binding the shared collection lets the list show IsScanned changes made later by
        // CompleteScan and BarCode_Tapped.
        xBarcodes.ItemsSource = App.CurrentDeliveryDataPackage.ScannedBarcodes;

        // Reads a single one-dimensional barcode per detection, with TryHarder trading speed for
        // accuracy.
        Camera.Options = new BarcodeReaderOptions
        {
            Formats = BarcodeFormats.OneDimensional,
            Multiple = false,
            AutoRotate = false,
            TryHarder = true
        };

        // Restores the saved scanner choice; SetScannerControls then shows the matching input
        // controls.
        chkUseExternalScanner.IsChecked = Settings.UseExternalScanner;
        SetScannerControls();
    }

    private void CameraView_OnDetected(object sender, BarcodeDetectionEventArgs e)
    {
        // workaround to stop multiple reads
        Camera.IsDetecting = false;

        if (e.Results == null)
        {
            // nothing was read, start scanning again
            Camera.IsDetecting = true;
            return;
        }

        // Processing runs through the page Dispatcher because CompleteScan changes UI controls;
        // detection stays off until the beep has started, so one label leads to one pass, and only
        // the first result's Value is used.
        Dispatcher.DispatchAsync(async () =>
        {
            CompleteScan(e.Results.FirstOrDefault().Value);

            var audioManager = Plugin.Maui.Audio.AudioManager.Current;
            player?.Dispose();
            beepStream?.Dispose();
            // The beep is reopened from the app package on each scan, after the old player and
            // stream are disposed.
            beepStream = await FileSystem.OpenAppPackageFileAsync("beep.mp3");
            player = audioManager.CreatePlayer(beepStream);
            player.Play();

            Camera.IsDetecting = true;
        });
    }

    private Stream GetStreamFromFile(string filename)
    {
        var assembly = typeof(App).GetTypeInfo().Assembly;

        var stream = assembly.GetManifestResourceStream(filename);

        return stream;
    }

    /// <summary>
    /// Shared by the camera and the text entry, and async void, so callers do not wait for it. Both
    /// sides are lower-cased before comparing, e.g. "AB12" arriving after "ab12" stops at the
    /// repeat check below.
    /// </summary>
    private async void CompleteScan(string result)
    {
        if (result.ToLower() == _lastScannedBarcode)
        {
            // Selecting the whole text lets the next external-scanner input replace it instead of
            // being appended.
            txtBarcode.CursorPosition = 0;
            txtBarcode.SelectionLength = txtBarcode.Text != null ? txtBarcode.Text.Length : 0;
            return;
        }

        _lastScannedBarcode = result.ToLower();

        Console.WriteLine("Scanner result: " + result);

        var foundBarcode = false;
        // The loop breaks at the first match, so if the list held the same barcode twice only the
        // first entry would be marked.
        foreach (var colli in App.CurrentDeliveryDataPackage.ScannedBarcodes)
        {
            if (colli.Barcode.ToLower() == result.ToLower())
            {
                if (!colli.IsScanned)
                    // this is a new barcode that has been scanned, so the driver needs to get a new signature
                    App.CurrentDeliveryDataPackage.Signature = null;

                colli.IsScanned = true;
                foundBarcode = true;
                break;
            }
        }

        // An unmatched barcode shows notFoundText; the matched branch hides it again.
        if (!foundBarcode)
        {
            notFoundText.IsVisible = true;

            // Vibrate different when barcode is not found.
            try
            {
                Vibration.Vibrate();
                await Task.Delay(500);
                await Task.Delay(500);
            }
            catch (FeatureNotSupportedException)
            {
                // Feature not supported on device
            }
            catch (Exception ex)
            {
                Console.WriteLine("Scanning failed 1. Error: " + ex.Message);
                // Other error has occurred.
            }
        }
        else
        {
            notFoundText.IsVisible = false;

            try
            {
                Vibration.Vibrate();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(500);
                });
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                Console.WriteLine(fnsEx.Message);
                // Feature not supported on device
            }
            catch (Exception ex)
            {
                Console.WriteLine("Scanning failed.2. Error: " + ex.Message);
                // Other error has occurred.
            }
        }

        txtBarcode.CursorPosition = 0;
        txtBarcode.SelectionLength = txtBarcode.Text != null ? txtBarcode.Text.Length : 0;
    }

    private async void btnGoBack_Clicked(object sender, EventArgs e)
    {


        // If ScannedBarcodes is null, no event is raised but the page still pops. The alert
        // returns true for OK, and choosing "Annullér" keeps the driver on the page.
        if (App.CurrentDeliveryDataPackage.ScannedBarcodes != null)
        {
            var notAllScanned = App.CurrentDeliveryDataPackage.ScannedBarcodes.Where(c => c.IsScanned == false).FirstOrDefault();
            if (notAllScanned != null)
            {
                if(!await DisplayAlert("Manglende skanninger", "Ikke alle stregkoder på leveringen er blevet skannet. Er du sikker på at du vil fortsætte?", "OK", "Annullér"))
                    return;
            }

            var args = new BarcodesScannedEventargs();
            OnBarcodesScanned(args);
        }


        await Navigation.PopAsync();
    }

    private async void BarCode_Tapped(object sender, EventArgs e)
    {
        // In external-scanner mode the entry is cleared before the action sheet is shown.
        if(chkUseExternalScanner.IsChecked)
            txtBarcode.Text = string.Empty;

        // The casts expect the tap gesture's parameter to be a ColliModel; the parcel is then
        // looked up again in the shared list by exact, case-sensitive barcode.
        var tapEvent = (TappedEventArgs)e;
        var colli = (ColliModel)tapEvent.Parameter;

        // Barcode tapped, lets let the driver take a photo of the defective package
        var foundColli = App.CurrentDeliveryDataPackage.ScannedBarcodes.Where(c => c.Barcode == colli.Barcode).FirstOrDefault();

        var actions = new List<string>();
        var actionResult = string.Empty;

        // The sheet offers one photo action chosen by whether a defect image exists, plus a manual
        // action: remove when already manually registered, add only when not yet scanned,
        // otherwise nothing.
        if (foundColli.DefectPackageImage != null)
            actions.Add("Fjern defekt emb. billede");
        else
            actions.Add("Emb. defekt");

        if (foundColli.ManuelRegistrering)
            actions.Add("Fjern manuel stregkode");
        else if(!foundColli.IsScanned)
            actions.Add("Manuel stregkode");

        // The returned string is the chosen button text matched by the switch below; cancelling
        // matches no case.
        actionResult = await DisplayActionSheet(foundColli.Barcode, "Annullér", null, actions.ToArray());
        
        switch (actionResult)
        {
            case "Emb. defekt":
                if (!CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Tilladelse mangler", "Vi mangler tilladelse til at bruge dit kamera", "Ok");
                    return;
                }
                else
                {
                    var image = await MediaPicker.CapturePhotoAsync();
                    // The old image is cleared first, so a cancelled capture that returns null
                    // leaves the parcel with no image.
                    foundColli.DefectPackageImage = null;

                    if (image != null)
                    {
                        //We selected an image
                        foundColli.DefectPackageImage = image;
                    }
                }
                break;

            case "Manuel stregkode":
                // A nonzero ManuelleScanSetting marks the parcel manual and scanned at once; zero
                // opens EnterBarcodePopup so the driver types the code instead.
                if (App.CurrentDeliveryDataPackage.RouteStop.ManuelleScanSetting != 0)
                {
                    foundColli.ManuelRegistrering = true;
                    foundColli.IsScanned = true;
                }
                else
                {
                    var enterBarcodePopup = new EnterBarcodePopup(foundColli);
                    enterBarcodePopup.BarcodeEntered += EnterBarcodePopup_BarcodeEntered;
                    await MopupService.Instance.PushAsync(enterBarcodePopup);
                }
                break;

            case "Fjern defekt emb. billede":
                foundColli.DefectPackageImage = null;
                break;

            case "Fjern manuel stregkode":
                // Both flags are reset, so the parcel counts as unscanned again for the warning
                // shown when leaving the page.
                foundColli.ManuelRegistrering = false;
                foundColli.IsScanned = false;
                break;
        }

    }

    private void EnterBarcodePopup_BarcodeEntered(object sender, EnterBarcodeEventArgs e)
    {
    }

    /// <summary>
    /// Persists the choice and stops camera detection while the external scanner is in use.
    /// </summary>
    private void chkUseExternalScanner_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        Settings.UseExternalScanner = chkUseExternalScanner.IsChecked;
        Camera.IsDetecting = !chkUseExternalScanner.IsChecked;
        SetScannerControls();
    }

    /// <summary>
    /// Raised when the scanner or keyboard finishes an entry; empty input is ignored.
    /// </summary>
    private void txtBarcode_Completed(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(txtBarcode.Text))
            return;

        CompleteScan(txtBarcode.Text);
    }

    /// <summary>
    /// Switches between the camera grid and the entry stack; in external mode the entry gets focus
    /// so the scanner's keystrokes land in it.
    /// </summary>
    private void SetScannerControls()
    {
        gridScanner.IsVisible = !chkUseExternalScanner.IsChecked;
        stackBarcode.IsVisible = chkUseExternalScanner.IsChecked;

        if (chkUseExternalScanner.IsChecked)
        {
            txtBarcode.Focus();
            txtBarcode.BackgroundColor = Colors.Green;
            txtBarcode.Placeholder = "Klar til skanning";
        }
        else
        {
            Camera.IsDetecting = true;
        }
    }

    /// <summary>
    /// A green entry shows it has focus and will receive scans.
    /// </summary>
    private void txtBarcode_Focused(object sender, FocusEventArgs e)
    {
        txtBarcode.BackgroundColor = Colors.Green;
        txtBarcode.Placeholder = "Klar til skanning";
    }

    /// <summary>
    /// Turning red on focus loss shows that scans will not reach the entry until it is tapped
    /// again.
    /// </summary>
    private void txtBarcode_Unfocused(object sender, FocusEventArgs e)
    {
        txtBarcode.BackgroundColor = Colors.Red;
        txtBarcode.Placeholder = "Klik her for aktivere skanner";
    }
}
