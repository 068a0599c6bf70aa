/*
 * Runs a barcode-scanning screen whose behaviour depends on the DLScanType given to the
 * constructor, which also sets the header text and colour. Barcode_Completed is the main path: it
 * reads the last known position, looks up the delivery through DeliveryHelper, shows its details,
 * picks a status code and id by scan type, and posts status entries through PakkeHelper. Every
 * scan ends by selecting the scanned text and playing a beep. CurrentDelivery, set by a successful
 * scan, is the shared state that the weight and volume popups later edit and send back to the
 * server.
 */
using ValleBex.Helper;
using System;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;
using Plugin.Media;
using System.Globalization;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using ZXing.QrCode.Internal;
using Microsoft.Maui.Devices.Sensors;
using ZXing;
using Mopups.Services;

namespace ValleBex;

public partial class DLScannerPage : ContentPage
{
    public DLScanType DLScanType
    {
        get;
        set;
    }

    /// <summary>
    /// Null until a scan finds a delivery; the weight and volume tap handlers and
    /// Popup_ValueChanged read it.
    /// </summary>
    private Model.Delivery CurrentDelivery
    {
        get;set;
    }

    /// <summary>
    /// The player and its stream are kept between scans so the previous pair can be disposed before
    /// the next beep is created.
    /// </summary>
    private IAudioPlayer player;
    private Stream beepStream;

    /// <summary>
    /// The scan type is fixed for the page's lifetime; the switch below gives each known type its
    /// own header and background, and any other value falls to the lookup header with the action
    /// colour.
    /// </summary>
    public DLScannerPage(DLScanType dlscantype)
    {
        InitializeComponent();

        Navigation.RemovePage(new WarehousePage());

        this.DLScanType = dlscantype;

        // Registrer change event
        txtBarcode.Focused += TxtBarcode_Focused;

        // Indstil header bassed på den valgte handling
        switch (this.DLScanType)
        {
            case DLScanType.Receive:
                this.lblHeader.Text = "SCAN - ANKOMST";
                this.BackgroundColor = App.GreenColor;
                break;
            case DLScanType.Return:
                this.lblHeader.Text = "SCAN - RETUR";
                this.BackgroundColor = App.RedColor;    
                break;
            case DLScanType.Damage:
                this.lblHeader.Text = "SCAN - EMB. DEFEKT";
                this.BackgroundColor = App.YellowColor;
                break;
            case DLScanType.RunningScan:
                this.lblHeader.Text = "SCAN - UNDERVEJS";
                this.BackgroundColor = App.BlueColor;
                break;
            default:
                this.lblHeader.Text = "SCAN - OPSLAG";
                this.BackgroundColor = App.ActionColor;
                break;
        }        
    }

    /// <summary>
    /// Changes only the placeholder text, so the user can see that the field is focused and ready
    /// for scanner input.
    /// </summary>
    private void TxtBarcode_Focused(object sender, FocusEventArgs e)
    {
        this.txtBarcode.Placeholder = "Klar til skanning!";
    }

    private void TxtBarcode_Unfocused(object  sender, FocusEventArgs e)
    {
        this.txtBarcode.Placeholder = "Klik her for at skanne stregkoden!";
    }

    /// <summary>
    /// Asks for location permission only when it is not already granted; if the user refuses, an
    /// alert is shown, but scanning still works because Barcode_Completed falls back to position
    /// (0,0).
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                await DisplayAlert("Mangler adgang til placering", "Gå venligst til indstillinger og tillad adgang til lokationen.", "OK");
                return;
            }
            else
            {
                // Prøv at forspørge på lokationen for at give tilladelsen med det samme.
                try
                {
                    Geolocation.GetLocationAsync();
                }
                catch
                {

                }
            }
        }
    }

    private async void btnGoBack_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }

    private async void Barcode_Completed(object sender, EventArgs e)
    {
        Console.WriteLine("Barcode completed!");

        try
        {
            // The cached last known fix is used rather than a fresh reading; when none exists,
            // (0,0) is used as the marker for "no position", which the status branch below checks
            // before posting.
            Location? location = await Geolocation.GetLastKnownLocationAsync();
            if (location == null)
            {
                location = new Location(0,0);
                this.lblDebugInfo.Text = "GPS ikke slået til";
            }

            // Hent pakkens detaljer.
            Model.Delivery? delivery = await DeliveryHelper.GetDelivery(txtBarcode.Text);
            
            // Hvis vi er i ankomst scan tilstanden opdater og indsæt en status på denne pakke på vognmandens account!
            if (this.DLScanType == DLScanType.Receive)
            {
                // This insert runs before the lookup result is checked, so a receive scan records
                // status 90 even when no delivery was found, with an empty package id and possibly
                // position (0,0).
                string pakkeid = string.Empty;
                if (delivery != null)
                {
                    pakkeid = delivery.PakkeId;
                }
                // Coordinates are turned to text with the current culture and commas replaced by
                // dots, so a Danish-formatted 55,67 is sent as 55.67.
                await PakkeHelper.InsertStatus(new Model.DeliveryPakkeStatus(pakkeid, "90", TELVIDEXHelper.SerializeDate(DateTime.Now), 
                    string.Empty, string.Empty, Data.Settings.Username, 0.ToString(), string.Empty,string.Empty, location.Latitude.ToString().Replace(",","."), 
                    location.Longitude.ToString().Replace(",", "."), false));
            }

            if (delivery != null)
            {
                // Stored before any further checks, so the popups can edit this delivery even if a
                // later step in this method fails or returns.
                CurrentDelivery = delivery;

                LoadDataFromDelivery(delivery);

                // Tjek om hub id passer med license id typpen!
                try
                {
                    // Only the last character of the hub value is compared with LicenseID: hub 62
                    // gives 2, which matches license 2. A non-numeric last character throws, and
                    // the empty catch then skips the warning.
                    string hubId = delivery.Hub.ToString();
                    int hubNumber = Convert.ToInt16(hubId.Substring(hubId.Length - 1));
                    if(hubNumber != Data.Settings.LicenseID)
                    {
                        await this.DisplayAlert("Forkert hub", "Pakken befinder sig på den forkerte hub.", "OK");                        
                    }
                }
                catch
                {

                }

                // Modtagelse, er den før 18 så skal vi ikke vise ruten, da den ikke er oprettet endnu.
                // også selvom stop nummer ikke er summeret ordenligt for vognmanden, så bør den heller ikke oprettes.
                if (this.DLScanType == DLScanType.Receive)
                {
                    int timeLimit = 18;

                    routeInfo.IsVisible = false;
                    // The cut-off is 18:00 today. At 17:30 the route is shown for a delivery dated
                    // today or later; at 19:00 a delivery dated today stays hidden and only
                    // tomorrow or later is shown.
                    DateTime datelimit = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, timeLimit, 0, 0);
                    if (DateTime.Now <= datelimit)
                    {
                        if(delivery.Date >= DateTime.Now.Date)
                        {
                            routeInfo.IsVisible = true;
                        }
                    }
                    else
                    {
                        DateTime tomorrow = DateTime.Now.AddDays(1).Date;

                        if (delivery.Date >= tomorrow)
                        {
                            routeInfo.IsVisible = true;
                        }
                    }
                }

                // Opdater rapporteringen
                string id = delivery.PakkeId;
                int newStatusNumber = 0;

                // Damage sends its own status below, so only Return and RunningScan use this code
                // and id for posting; Receive already posted status 90 above.
                switch(this.DLScanType)
                {
                    case DLScanType.Receive:
                        newStatusNumber = 90;   // Opslag status
                        break;
                    case DLScanType.Return:
                        newStatusNumber = 10;   // Retur status
                        break;
                    case DLScanType.Damage:
                        newStatusNumber= 80;   // Nægtet besked
                        id = delivery.MappeNavn;
                        break;
                    case DLScanType.RunningScan:
                        newStatusNumber = 21;
                        break;
                    default:
                        newStatusNumber = 0;
                        break;
                }

                // Hvis vi er det andet en ankomst scanninge i for dato - så er det en udkørt pakke.
                if (this.DLScanType != default(DLScanType) && this.DLScanType != DLScanType.Damage && this.DLScanType != DLScanType.Receive)
                {
                    // The (0,0) marker set above blocks the update, so no status is posted without
                    // a real position.
                    if (location.Latitude == 0 && location.Longitude == 0)
                    {
                        await this.DisplayAlert("Fejl", "Der er ingen adgang til din placering. Dette er nødvendigt før at pakkens status kan opdateres.", "OK");
                    }
                    else
                    {
                        await PakkeHelper.InsertStatus(new Model.DeliveryPakkeStatus(id, newStatusNumber.ToString(), TELVIDEXHelper.SerializeDate(DateTime.Now),
                        string.Empty, 
                        string.Empty, 
                        Data.Settings.Username, 
                        0.ToString(), 
                        string.Empty,
                        string.Empty, 
                        location.Latitude.ToString().Replace(",", "."),
                        location.Longitude.ToString().Replace(",", "."), false));
                    }
                }
                // Hvis dette er scanning af vognmanden der fejler i en eller anden grund, så tag et billede.
                else if (this.DLScanType == DLScanType.Damage)
                {
                    // Indtast kommentar.
                    string comment = await DisplayPromptAsync("Indtast kommentar", "", "OK", "Ingen kommentar");

                    // Tag billede af den beskadiget pakke.
                    var cameraPermission = await PermissionHelper.Camera();

                    if (CrossMedia.Current.IsTakePhotoSupported && cameraPermission)
                    {
                        var result = await MediaPicker.CapturePhotoAsync();

                        // If the user cancels the camera, no photo is uploaded and no damage
                        // status is posted.
                        if (result is not null)
                        {
                            // The upload returns the photo's location; it is stored in the status
                            // together with its file name and a "1" where the other inserts pass
                            // "0".
                            string uri = await PakkeHelper.UploadPhoto(delivery.PakkeId, result);

                            await PakkeHelper.InsertStatus(new Model.DeliveryPakkeStatus(
                                delivery.PakkeId,
                                "80",
                                TELVIDEXHelper.SerializeDate(DateTime.Now),
                                comment??string.Empty,
                                string.Empty,
                                Data.Settings.Username,
                                1.ToString(),
                                uri,
                                Path.GetFileName(uri),
                                location.Latitude.ToString().Replace(",", "."),
                                location.Longitude.ToString().Replace(",", "."),
                                false));
                        }
                    }
                    else
                    {
                        await DisplayAlert("Tilladelse mangler", "Vi mangler tilladelse til at bruge dit kamera", "Ok");
                        // Returning here still runs the finally block, so the beep plays, but the
                        // delivery and not-found panels keep their previous visibility.
                        return;
                    }
                }

                // vis modtagelsen
                deliveryInfo.IsVisible = true;
                notFound.IsVisible = false;
            }
            else
            {
                // Vis ikke fundet.
                deliveryInfo.IsVisible = false;
                notFound.IsVisible = true;
            }
           
        }
        catch (NoNetworkException)
        {
            // Caught before the general handler so a missing connection shows its own message
            // instead of the exception text.
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            await DisplayAlert("Fejl", ex.Message, "OK");
        }
        finally
        {
            // Marker hele scan feltet.
            this.txtBarcode.CursorPosition = 0;
            // Selecting all the text lets the next scan overwrite the previous barcode instead of
            // appending to it.
            this.txtBarcode.SelectionLength = (txtBarcode.Text != null ? txtBarcode.Text.Length : 0);

            // Tjek om der er lavet fejl under vejen!
            player?.Dispose();
            beepStream?.Dispose();
            beepStream = await FileSystem.OpenAppPackageFileAsync("beep.mp3");
            player = AudioManager.Current.CreatePlayer(beepStream);
            player.Play();
            // The debug panel appears only when some step has written text, for example the
            // missing-GPS notice.
            this.debugInfo.IsVisible = !String.IsNullOrEmpty(this.lblDebugInfo.Text);
        }
    }

    private void LoadDataFromDelivery(Model.Delivery delivery)
    {
        // Setting the thread culture to Danish makes ShortDatePattern, and later number formatting
        // in this thread, follow Danish rules; weight and volume use the explicit culture with
        // four decimals.
        CultureInfo culture = CultureInfo.CreateSpecificCulture("da-DK");
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("da-DK");

        lblRouteRef.Text = delivery.RouteRef;
        lblStopNo.Text = delivery.StopNr.ToString();
        lblDeliveryDate.Text = delivery.Date.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
        lblColli.Text = delivery.Colli.ToString();
        lblWeight.Text = delivery.Weight.ToString("N4", culture) + " Kg";
        lblVolume.Text = delivery.Volume.ToString("N4", culture) + " M2";
        lblStatusName.Text = delivery.StatusName;

        switch (this.DLScanType)
        {
            case DLScanType.Lookup:
                // Stop numbers above 20 get a black background; at 20 or below the background is
                // transparent, and the text stays white in both cases.
                if (delivery.StopNr > 20)
                {
                    stopNrStack.BackgroundColor = Colors.Black;
                    lblStop.TextColor = Colors.White;
                    lblStopNo.TextColor = Colors.White;
                }
                else
                {
                    stopNrStack.BackgroundColor = Colors.Transparent;
                    lblStop.TextColor = Colors.White;
                    lblStopNo.TextColor = Colors.White;
                }
                break;
            case DLScanType.Receive:  
            case DLScanType.Return:   
            case DLScanType.Damage:
            case DLScanType.RunningScan:
                if (delivery.StopNr > 20)
                {
                    stopNrStack.BackgroundColor = Colors.Black;
                    lblStop.TextColor = Colors.White;
                    lblStopNo.TextColor = Colors.White;
                }
                else
                {
                    stopNrStack.BackgroundColor = Colors.Transparent;
                    lblStop.TextColor = Colors.White;
                    lblStopNo.TextColor = Colors.White;
                }
                break;
        }
    }

    /// <summary>
    /// Reads CurrentDelivery, so it relies on a scan having found a delivery first; the popup's
    /// result arrives in Popup_ValueChanged.
    /// </summary>
    private async void ChangeWeight_Tapped(object sender, EventArgs e)
    {
        // Vis popup vægt
        ValueChangePopup popup = new ValueChangePopup(ChangeValueType.Weight, CurrentDelivery.Weight);
        popup.ValueChanged += Popup_ValueChanged;
        await MopupService.Instance.PushAsync(popup);
    }

    private async void ChangeVolume_Tapped(object sender, EventArgs e)
    {
        // Vis popup volume
        ValueChangePopup popup = new ValueChangePopup(ChangeValueType.Volume, CurrentDelivery.Volume);
        popup.ValueChanged += Popup_ValueChanged;
        await MopupService.Instance.PushAsync(popup);
    }

    // Popup gav en værdi retur der skal ændres.
    private async void Popup_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        // Checked first so that nothing local changes when the values cannot be sent.
        if (Connectivity.NetworkAccess == NetworkAccess.None)
        {
            await DisplayAlert("Ingen netværk", "Der er ingen forbindelse til internettet", "OK");
            return;
        }

        CultureInfo culture = CultureInfo.CreateSpecificCulture("da-DK");

        // Opdater hubstatus.
        int hub; // 61 Holbæk, 62 Ringsted

        // License 1 maps to hub 61 and any other license to 62, which matches the last-digit check
        // in Barcode_Completed.
        if(Data.Settings.LicenseID == 1)
        {
            hub = 61;
        }
        else
        {
            hub = 62;
        }

        Model.DeliveryHeader? header = await DeliveryHelper.GetHeaderFromPakkeId(CurrentDelivery.PakkeId);
        // Without a header the method stops before touching CurrentDelivery or the labels, so the
        // new value is dropped.
        if (header == null)
        {
            return;
        }

        header.Planning_Status = hub;

        // Hvis kommentaren ikke allerede indholder ændring af vejning og måling, så skal den skrives i kommentaren!
        if(String.IsNullOrEmpty(header.DestRemark_customer))
        {
            header.DestRemark_customer = string.Empty;
        }

        // The marker is appended only once, so repeated weight or volume changes do not add it
        // again.
        if(!header.DestRemark_customer.Contains("Kontrol målt/vejet"))
        {
            header.DestRemark_customer = header.DestRemark_customer + " Kontrol målt/vejet";
        }

        // Only the changed measure is written to CurrentDelivery and its label; the other keeps
        // its scanned value.
        if (e.ChangeValueType == ChangeValueType.Volume)
        {
            CurrentDelivery.Volume = e.NewValue;
            lblVolume.Text = e.NewValue.ToString("N4", culture) + " M2";
        }
        else
        {
            CurrentDelivery.Weight = e.NewValue;
            lblWeight.Text = e.NewValue.ToString("N4", culture) + " Kg";
        }

        // Lav en opdatering af tingene.
        PakkeHelper.Update(CurrentDelivery);
        await DeliveryHelper.UpdateHeaderPlanningStatus(header);
    }
}
