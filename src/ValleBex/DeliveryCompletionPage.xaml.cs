/*
 * Drives the screen where a driver finishes one delivery stop, working on the shared
 * App.CurrentDeliveryDataPackage and not on page-local state. The constructor clears that
 * package's photos, signature and event, and each task tile pushes a child page that writes its
 * result back into the package. OnAppearing then refreshes the check marks whenever the page
 * becomes visible again. On completion, AllDataCollected validates the package against the
 * selected event's rules. The package is then either queued in App.FailedPackages when offline, or
 * uploaded through PakkeHelper as one status per scanned colli, under a status modal that shows
 * progress.
 */
using ValleBex.Helper;
using ValleBex.Model;
using ValleBex.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using ValleBex.Data;
using Microsoft.Maui.Storage;

namespace ValleBex;

public partial class DeliveryCompletionPage : ContentPage
{
	private List<DeliveryDataPackage> failedDeliveries;
	private DeliveryCompletionViewModel _viewModel;
	public DeliveryCompletionPage()
	{
		InitializeComponent();
        On<iOS>().SetUseSafeArea(true);

        // The package must be chosen before this page is built; every handler below reads it
        // without a null check.
        if (App.CurrentDeliveryDataPackage == null)
		{
			throw new Exception("CurrentDeliveryPackage cannot be null");
		}
		
		// AllDeliveryStatuses is a shared list, so selections from an earlier stop would otherwise
		// still show as chosen here.
		foreach (var item in DeliveryStatusHelper.AllDeliveryStatuses)
		{
			item.IsSelected = false;
		}
		
		// Clearing these fields starts each visit with no photos, signature or event. Scanned
		// barcodes and the comment are left as they are.
		App.CurrentDeliveryDataPackage.Photos = null;
        App.CurrentDeliveryDataPackage.Signature = null;
        App.CurrentDeliveryDataPackage.SignatureName = null;
        App.CurrentDeliveryDataPackage.SelectedEvent = null;

        BindingContext = App.CurrentDeliveryDataPackage.RouteStop;


    }
    /// <summary>
    /// This also runs each time a child page is popped, which is how the check marks pick up data
    /// that the child pages' event handlers stored in the package.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (failedDeliveries == null)
        {
            failedDeliveries = new List<DeliveryDataPackage>();
        }

        // If GPS permission is denied, the method returns early, so the order number and the check
        // marks are not refreshed.
        var gpsAllowed = await PermissionHelper.Location();
        if (!gpsAllowed)
        {
            await DisplayAlert("Tilladelse mangler", "Du skal give tilladelse til at vi må bruge din GPS Location", "Ok");
            return;
        }
        if(Connectivity.NetworkAccess == NetworkAccess.None)
        {
            headerControl.SetNoConnection();
        }
        xCustomerOrderRefLbl.Text = $"Ordrenr: {App.CurrentDeliveryDataPackage.RouteStop.CustomerOrderRef}";
        
        SetCheckMarks();
    }

    /// <summary>
    /// Returning to the previous page discards collected data only after confirmation. The scan
    /// flags live on the shared ColliModel objects, so they are reset here by hand.
    /// </summary>
    private async void btnGoBack_Clicked(object sender, EventArgs e)
    {
        if (App.CurrentDeliveryDataPackage.ContainsData)
        {
            var confirm = await DisplayAlert("Slet data?", "Al indsamlet data er ikke blevet afsendt og vil blive slettet. Fortsæt?", "OK", "Annullér");

            if (confirm)
            {
                foreach (var item in App.CurrentDeliveryDataPackage.ScannedBarcodes)
                {
                    item.IsScanned = false;
                    item.ManuelRegistrering = false;
                }
                App.CurrentDeliveryDataPackage.Comment = "";
                await Navigation.PopAsync();
            }
        }
        else
        {
            await Navigation.PopAsync();
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
    }

    private async void scanBarcode_Tapped(object sender, EventArgs e)
    {
        var scanPage = new BarcodeScanPage();
        scanPage.BarcodesScanned += ScanPage_BarcodesScanned;
        await Navigation.PushAsync(scanPage);
    }

    /// <summary>
    /// Each task gets an approved or not-approved icon from the package state. Only the event
    /// selection gates the complete button; photos, comment, signature and scans are enforced later
    /// by AllDataCollected.
    /// </summary>
    private void SetCheckMarks()
    {
        if (App.CurrentDeliveryDataPackage == null)
            return;

        if (App.CurrentDeliveryDataPackage.ScannedBarcodes != null)
        {
            // A single scanned colli is enough for the approved icon. If ScannedBarcodes is null,
            // the icon is left unchanged.
            imgScanBarcodes.Source = App.CurrentDeliveryDataPackage.ScannedBarcodes.Where(c => c.IsScanned == true).ToList().Count > 0 ? "approved_circle" : "not_approved_circle";
        }
        if (App.CurrentDeliveryDataPackage.SelectedEvent != null)
        {
            imgSelectEvent.Source = "approved_circle";
            btnComplete.IsEnabled = true;
        }
        else
        {
            imgSelectEvent.Source = "not_approved_circle";
            btnComplete.IsEnabled = false;
        }
        if (App.CurrentDeliveryDataPackage.Photos != null && App.CurrentDeliveryDataPackage.Photos.Count > 0)
        {
            imgTakePhotos.Source = "approved_circle";
        }
        else
        {
            imgTakePhotos.Source = "not_approved_circle";
        }

        imgComment.Source = !string.IsNullOrEmpty(App.CurrentDeliveryDataPackage.Comment) ? "approved_circle" : "not_approved_circle";
        imgSignature.Source = App.CurrentDeliveryDataPackage.Signature == null ? "not_approved_circle" : "approved_circle";
    }

    private void ScanPage_BarcodesScanned(object sender, BarcodesScannedEventargs e)
    {
    }

    private async void selectEvent_Tapped(object sender, EventArgs e)
    {
        var eventPage = new EventSelectorPage();
        eventPage.EventSelected += EventPage_EventSelected;
        await Navigation.PushAsync(eventPage);
    }

    private void EventPage_EventSelected(object sender, EventSelectedEventargs e)
    {
    }

    private async void takePictures_Tapped(object sender, EventArgs e)
    {
        var photoPage = new PhotoPage(App.CurrentDeliveryDataPackage.Photos);
        photoPage.PhotosTaken += PhotoPage_PhotosTaken;
        await Navigation.PushAsync(photoPage);
    }

    /// <summary>
    /// Any change to the photos clears an existing signature, so the customer must sign again after
    /// the photo set changes. The returned list always replaces the stored one.
    /// </summary>
    private void PhotoPage_PhotosTaken(object sender, PhotosTakenEventargs e)
    {
        if (e.ChangesMade)
        {
            App.CurrentDeliveryDataPackage.Signature = null;
        }
        App.CurrentDeliveryDataPackage.Photos = e.Photos;
        
    }

    private async void getComment_Tapped(object sender, EventArgs e)
    {
        var cpage = new CommentPage(App.CurrentDeliveryDataPackage.Comment);
        cpage.CommentEntered += CommentPage_CommentEntered;
        await Navigation.PushAsync(cpage);
    }

    private void CommentPage_CommentEntered(object sender, CommentEventargs e)
    {
        App.CurrentDeliveryDataPackage.Comment = e.Comment;
    }

    /// <summary>
    /// The answer selects the SignaturePage mode. On "Nej", a BarcodeScanPage is pushed on top of
    /// the signature page, so the scan page is shown first and the signature page appears when it
    /// is popped.
    /// </summary>
    private async void getSignature_Tapped(object sender, EventArgs e)
    {
        if (await DisplayAlert("", "Pakker modtaget uden skadet emballage", "Ja", "Nej"))
        {
            var spage = new SignaturePage(false);
            spage.Signed += SignaturePage_Signed;
            await Navigation.PushAsync(spage);
        }
        else
        {
            var spage = new SignaturePage(true);
            spage.Signed += SignaturePage_Signed;
            await Navigation.PushAsync(spage);
            var scanPage = new BarcodeScanPage();
            await Navigation.PushAsync(scanPage);
        }
        

    }

    private void SignaturePage_Signed(object sender, SignedEventargs e)
    {
    }

    /// <summary>
    /// The button is disabled before validation. Connectivity is sampled once here, so the offline
    /// branch below depends on the state at tap time and not on later changes.
    /// </summary>
    public async void btnComplete_Clicked(object sender, EventArgs e)
    {
        var confirm = await DisplayAlert("Levér ordren?", "Send data og afslut leveringen?", "OK", "Annullér");
        if (!confirm) return;
        var network = Connectivity.NetworkAccess;

        btnComplete.IsEnabled = false;

        var allDataCollected = await AllDataCollected();
        if (allDataCollected == false)
        {
            return;
        }
        else
        {
            var statusSentToServer = false;

            // Offline completion uploads nothing. The whole package goes into App.FailedPackages
            // and the page is popped.
            if (network == NetworkAccess.None)
            {
                App.FailedPackages.Add(App.CurrentDeliveryDataPackage);
                await Navigation.PopAsync();
            }
            else
            {

                try
                {
                    // The event ID is sent as a string code. For example, event 20 becomes "19"
                    // when any colli in ScannedBarcodes has a DefectPackageImage, whether or not
                    // it is scanned, and that code is used by every status below.
                    var codeOK = App.CurrentDeliveryDataPackage.SelectedEvent.ID.ToString();
                    if(codeOK == "20")//Skal tjekke hvis der er defekte, hvis der registreres med event 20.
                    {
                        if(App.CurrentDeliveryDataPackage.ScannedBarcodes.Where(i=> i.DefectPackageImage != null).Count() > 0)
                        {
                            codeOK = "19";
                        }
                    }
                    MessagingCenter.Send<DeliveryCompletionPage, string>(this, "UpdateStatus", "Opdaterer data på leveringen...");
                    await Navigation.PushModalAsync(new StatusModal(), true);
                    // Coordinates are fetched only when either one is missing. The last known
                    // location is used, with (0, 0) when none is available.
                    if (string.IsNullOrEmpty(App.CurrentDeliveryDataPackage.Latitude) || string.IsNullOrEmpty(App.CurrentDeliveryDataPackage.Longitude))
                    {
                        var location = await Geolocation.GetLastKnownLocationAsync() ?? new Location(0, 0);
                        App.CurrentDeliveryDataPackage.Latitude = location.Latitude.ToString();
                        App.CurrentDeliveryDataPackage.Longitude = location.Longitude.ToString();
                    }
                    // collis refers to the same list as ScannedBarcodes, so the IsScanned flags
                    // read below are the ones set during scanning.
                    List<ColliModel> collis = App.CurrentDeliveryDataPackage.ScannedBarcodes;
                    // Each scanned colli with a defect image gets its own upload and its own
                    // status with event "80" and its own barcode. The progress message is
                    // broadcast on every iteration, including for collis that are skipped.
                    foreach (var colli in App.CurrentDeliveryDataPackage.ScannedBarcodes)
                    {
                        MessagingCenter.Send<DeliveryCompletionPage, string>(this, "UpdateStatus", "Sender billeder af skader...");
                        if (colli.IsScanned && colli.DefectPackageImage != null)
                        {
                            var completeUrl = await PakkeHelper.UploadPhoto(App.CurrentDeliveryDataPackage.RouteStop.DeliveryID, colli.DefectPackageImage);
                            // Coordinates are converted to strings with the current culture, so a
                            // decimal comma is swapped for a dot. For example, "55,6761" becomes
                            // "55.6761".
                            await PakkeHelper.InsertStatus(new DeliveryPakkeStatus(colli.Barcode, "80", TELVIDEXHelper.SerializeDate(DateTime.Now), App.CurrentDeliveryDataPackage.Comment, App.CurrentDeliveryDataPackage.SignatureName, Settings.Username, "1", completeUrl, Path.GetFileName(completeUrl), App.CurrentDeliveryDataPackage.Latitude.Replace(",", "."), App.CurrentDeliveryDataPackage.Longitude.Replace(",", "."),colli.ManuelRegistrering));
                        }
                    }
                    // Each photo is uploaded once, then its URL is reported for every scanned
                    // colli. For example, 2 photos and 3 scanned collis give 2 uploads and 6
                    // InsertStatus calls.
                    if (App.CurrentDeliveryDataPackage.Photos != null)
                    {
                        var imgCount = App.CurrentDeliveryDataPackage.Photos.Count;
                        int cnt = 1;
                        foreach (var item in App.CurrentDeliveryDataPackage.Photos)
                        {
                            // Network loss between uploads is turned into NoNetworkException,
                            // which the dedicated catch below reports to the driver.
                            if (Connectivity.NetworkAccess == NetworkAccess.None)
                                throw new NoNetworkException();

                            MessagingCenter.Send<DeliveryCompletionPage, string>(this, "UpdateStatus", $"Sender billede {cnt} af {imgCount}...");
                            cnt++;
                            var completeUrl = await PakkeHelper.UploadPhoto(App.CurrentDeliveryDataPackage.RouteStop.DeliveryID, item);

                            foreach (var col in collis)
                            {
                                var deliveryID = col.Barcode;
                                // For event 80, the status key is the stop's DeliveryID instead of
                                // the colli barcode, so the same ID is sent once per scanned
                                // colli.
                                if (App.CurrentDeliveryDataPackage.SelectedEvent.ID == 80)
                                    deliveryID = App.CurrentDeliveryDataPackage.RouteStop.DeliveryID;

                                if (col.IsScanned)
                                {
                                    var fileName = Path.GetFileName(completeUrl);
                                    // Photo statuses carry an empty signature name and the "1"
                                    // argument.
                                    var req = new DeliveryPakkeStatus(deliveryID, codeOK, TELVIDEXHelper.SerializeDate(DateTime.Now), App.CurrentDeliveryDataPackage.Comment, String.Empty, Settings.Username, "1", completeUrl, fileName,App.CurrentDeliveryDataPackage.Latitude.Replace(",", "."),App.CurrentDeliveryDataPackage.Longitude.Replace(",","."),col.ManuelRegistrering);
                                    await PakkeHelper.InsertStatus(req);
                                    statusSentToServer = true;
                                }
                            }
                        }
                    }
                    // The signature is uploaded once per delivery, and its URL is attached to a
                    // status for each scanned colli with the "2" argument and the signer's name.
                    if (App.CurrentDeliveryDataPackage.Signature != null)
                        {
                        if (Connectivity.NetworkAccess == NetworkAccess.None)
                            throw new NoNetworkException();
                        MessagingCenter.Send<DeliveryCompletionPage, string>(this, "UpdateStatus", "Sender underskrift fil...");
                        var completeUrl = await PakkeHelper.UploadSignature(App.CurrentDeliveryDataPackage.RouteStop.DeliveryID);

                        foreach (var col in collis)
                        {
                            var deliveryID = col.Barcode;
                            if (App.CurrentDeliveryDataPackage.SelectedEvent.ID == 80)
                                deliveryID = App.CurrentDeliveryDataPackage.RouteStop.DeliveryID;
                            var eventId = codeOK;
                            if (col.IsScanned)
                            {
                                var fileName = Path.GetFileName(completeUrl);
                                var request = new DeliveryPakkeStatus(deliveryID, eventId, TELVIDEXHelper.SerializeDate(DateTime.Now), App.CurrentDeliveryDataPackage.Comment, App.CurrentDeliveryDataPackage.SignatureName, Settings.Username, "2", completeUrl, fileName, App.CurrentDeliveryDataPackage.Latitude.Replace(",", "."),App.CurrentDeliveryDataPackage.Longitude.Replace(",","."),col.ManuelRegistrering);
                                await PakkeHelper.InsertStatus(request);
                                statusSentToServer = true;

                            }
                        }
                    }
                    // When no photo or signature status was sent, each scanned colli still gets
                    // one status, with empty URL and file name and the "0" argument. This also
                    // covers the case where photos exist but no colli is scanned, which then sends
                    // nothing.
                    if (statusSentToServer == false)
                    {

                        foreach (var col in collis.Where(c => c.IsScanned))
                        {
                          await PakkeHelper.InsertStatus(new DeliveryPakkeStatus(col.Barcode, codeOK, TELVIDEXHelper.SerializeDate(DateTime.Now), App.CurrentDeliveryDataPackage.Comment, App.CurrentDeliveryDataPackage.SignatureName, Settings.Username, "0", string.Empty, string.Empty, App.CurrentDeliveryDataPackage.Latitude.Replace(",", "."), App.CurrentDeliveryDataPackage.Longitude.Replace(",", "."),col.ManuelRegistrering));
                        }
                    }

                    // The stop's status is updated only after all sends succeed. Convert.ToInt16
                    // throws OverflowException for IDs above 32767, and that exception is handled
                    // by the general catch.
                    App.CurrentDeliveryDataPackage.RouteStop.DeliveryStatusID = Convert.ToInt16(App.CurrentDeliveryDataPackage.SelectedEvent.ID);
                    // Scan flags are reset only on success. After a failure they remain, so
                    // pressing complete again resends statuses for the same collis.
                    foreach (var item in App.CurrentDeliveryDataPackage.ScannedBarcodes)
                    {
                        item.IsScanned = false;
                        item.ManuelRegistrering = false;
                    }
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    Console.WriteLine(fnsEx.Message);
                    return;
                }
                catch (PermissionException pEx)
                {
                    Console.WriteLine(pEx.Message);
                    await DisplayAlert("Adgang til lokation mangler", "åben venligst indstillingerne og tillad at TELVIDEX app'en har adgang til din lokation ved brug.", "OK");
                    return;
                }
                catch (NoNetworkException) 
                {
                    await DisplayAlert("Ingen netværksforbindelse", "Tjek forbindelsen til internettet og prøv at sende data igen. Hvis du forlader siden uden at trykke 'Udfør' igen,  vil al data forsvinde.", "OK - Det er forstået");
                    return;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    await DisplayAlert("Fejl", $"{ex.Message}", "OK");
                    return;
                }
                finally
                {
                    // PopModalAsync runs on every exit from the try block, removing the
                    // StatusModal pushed above.
                    await Navigation.PopModalAsync(true);
                }
                // Reached only when the try block completes, returning to the previous page after
                // a successful send.
                await Navigation.PopAsync(true);
            }
        }
    }

    /// <summary>
    /// The checks run in a fixed order: photos, comment, signature, then scanned barcodes. The
    /// first one that fails shows its alert and returns false, so the driver sees one missing item
    /// at a time.
    /// </summary>
    private async Task<bool> AllDataCollected()
    {

        if (App.CurrentDeliveryDataPackage.SelectedEvent.RequirePhoto)
        {
            int numPictureRequired = 0;
            // With SenderPhotos, the stop's AntalBillederKrævet sets the count; otherwise one
            // photo is enough. For example, 3 required and 2 taken gives 3 - 2 = 1 > 0, so the
            // alert is shown. A required count of 0 or less always passes.
            if(App.CurrentDeliveryDataPackage.SelectedEvent.SenderPhotos == true)
            {
                numPictureRequired = App.CurrentDeliveryDataPackage.RouteStop.AntalBillederKrævet;
                
            }
            else
            {
                numPictureRequired = 1;
            }
            
            if(numPictureRequired - (App.CurrentDeliveryDataPackage.Photos == null ? 0 : App.CurrentDeliveryDataPackage.Photos.Count) > 0) {
                await DisplayAlert("Manglende billeder", $"Tag venligst mindst {numPictureRequired} billede(r) af leveringen.", "OK");
                return false;
            }
        }
        if (App.CurrentDeliveryDataPackage.SelectedEvent.RequireComment && string.IsNullOrEmpty(App.CurrentDeliveryDataPackage.Comment))
        {
            await DisplayAlert("Manglende data", $"Indtast venligst en kommentar.", "OK");
            return false;
        }
        
        if (App.CurrentDeliveryDataPackage.SelectedEvent.RequireSignature && App.CurrentDeliveryDataPackage.Signature == null)
        {
            await DisplayAlert("Manglende data", $"Indhent venligst kundens underskrift.", "OK");
            return false;
        }
        // At least one colli must be scanned for every event, even when the event itself needs no
        // photo, comment or signature.
        if(App.CurrentDeliveryDataPackage.ScannedBarcodes.Where(c => c.IsScanned == true).ToList().Count == 0)
        {
            await DisplayAlert("Manglende data", $"Skan venligst pakkens stregkode", "OK");
            return false;
        }

        return true;
    }
}
