/*
 * Shows the pick list for one route and records package status codes through PakkeHelper when a
 * user marks an item missing, reports damaged packaging with a photo, or completes the list.
 * OnAppearing reads the last known location, loads the list and binds it to picklistView. The
 * missing-item and completion actions both go through an AdminConfirmPopup, whose AdminConfirmed
 * event is wired to a different handler in each case. Every reload replaces PluklisteData with a
 * new collection, so each caller assigns ItemsSource again afterwards.
 */
using ValleBex.Model;
using ValleBex.Helper;
using System.Collections.ObjectModel;
using Mopups.Services;
using Microsoft.Maui.Storage;
using ValleBex.Data;
using Microsoft.Maui.Devices.Sensors;
using Plugin.Media;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Media;

namespace ValleBex;

public partial class PicklistPage : ContentPage
{
    /// <summary>
    /// Raised only after PluklisteHelper.Close succeeds, and before the per-item completion
    /// statuses are written.
    /// </summary>
    public event EventHandler<EventArgs> PicklistClosed;
    protected virtual void OnPicklistClosed(EventArgs e)
    {
        PicklistClosed?.Invoke(this, e);
    }
    
    /// <summary>
    /// Replaced by RefreshPlukliste instead of being changed in place, so the list view keeps the
    /// old collection until ItemsSource is assigned again.
    /// </summary>
    public ObservableCollection<Plukliste> PluklisteData { get; set; }
    
    /// <summary>
    /// Coordinates for the status 80 and status 9 records; stays at (0, 0) when no location is
    /// available.
    /// </summary>
    public Location CurrentLocation { get; set; }


    public Route CurrentRoute { get; set; }

    public Plukliste CurrentPluklisteItem { get; set; }

    public PicklistPage(Route route)
    {
        InitializeComponent();
        
        CurrentRoute = route;

        BindingContext = this;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        // Fallback for when the lookup throws or returns null, so the later Latitude and Longitude
        // reads have a value.
        CurrentLocation = new Location(0, 0);
        try
        {
            CurrentLocation = await Geolocation.GetLastKnownLocationAsync() ?? CurrentLocation;
        }
        catch (Exception e)
        {
        }
        // Must run before the binding below, because PluklisteData is unset until the first
        // refresh.
        await RefreshPlukliste();

        try
        {
            picklistView.ItemsSource = PluklisteData;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async void OnLogout(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void picklistView_ItemTapped(object sender, EventArgs e)
    {
        var pluklisteItem = (e as TappedEventArgs).Parameter as Plukliste;
        
        // Cancelling or dismissing the sheet gives a value that matches neither case, so nothing
        // is recorded.
        var action = await DisplayActionSheet("Vælg handling", "Annullér", null, "Mangler", "Emb. defekt");

        switch (action)
        {
            case "Mangler":
                // This popup's AdminConfirmed event goes to AdminConfirmPage_AdminConfirmed, which
                // writes status 9 for this item.
                AdminConfirmPopup adminConfirmPage = new AdminConfirmPopup(pluklisteItem);
                adminConfirmPage.AdminConfirmed += AdminConfirmPage_AdminConfirmed;
                await MopupService.Instance.PushAsync(adminConfirmPage);
                break;
            case "Emb. defekt":
                if (!CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Tilladelse mangler", "Vi mangler tilladelse til at bruge dit kamera", "Ok");
                    return;
                }
                // Null when the user cancels the capture, in which case nothing is uploaded.
                var mediaFile = await MediaPicker.CapturePhotoAsync();

                if (mediaFile != null)
                {
                    // The returned blob URI is stored, and its file name is passed as a separate
                    // field. Replacing commas in the coordinates gives a dot separator in any
                    // culture, for example "55,67" becomes "55.67".
                    var blobUriResult = await PakkeHelper.UploadPhoto(pluklisteItem.ArtID, mediaFile);
                    // CODE 80 - Emballage defekt            
                    await PakkeHelper.InsertStatus(
                        new DeliveryPakkeStatus(pluklisteItem.ArtID, "80", TELVIDEXHelper.SerializeDate(DateTime.Now),
                            string.Empty, string.Empty, Settings.Username, 1.ToString(), blobUriResult, System.IO.Path.GetFileName(blobUriResult), CurrentLocation.Latitude.ToString().Replace(",","."), CurrentLocation.Longitude.ToString().Replace(",","."), false));
                }
                break;
        }
    }

    /// <summary>
    /// Runs when the completion popup opened by btnComplete_Clicked is confirmed.
    /// </summary>
    private async void AdminConfirmPage_ListCompleted(object sender, PluklisteEventArgs e)
    {
        if (!await PermissionHelper.Location())
        {
            await DisplayAlert("Tilladelse mangler", "Du skal give tilladelse til at vi må bruge din GPS Location", "Ok");
            return;
        }

        // If closing fails, the method stops before the event, the statuses and the route change.
        if (!await PluklisteHelper.Close(CurrentRoute.ActualRouteID))
        {
            await DisplayAlert("Noget gik galt.", $"Pluklisten kunne ikke afsluttes.\n Prøv igen!", "Ok");
            return;
        }
        
        OnPicklistClosed(new EventArgs());
        
        // 92 - Komplet
        Location myLocation = await Geolocation.GetLastKnownLocationAsync();

        if (myLocation == null)
        {
            myLocation = new Location(0.0, 0.0);
        }
        
        foreach (var dp in PluklisteData)
        {
            // Only items whose lower-cased status starts with "ankommet" or "genkørsel" and whose
            // KanLæsses is 1 get status 92, signed with the confirming admin's user name.
            if (dp.PackageStatus.ToLower().StartsWith("ankommet") || dp.PackageStatus.ToLower().StartsWith("genkørsel"))
            {
                if (dp.KanLæsses == 1)
                {
                    await PakkeHelper.InsertStatus(
                        new DeliveryPakkeStatus(dp.ArtID, "92", TELVIDEXHelper.SerializeDate(DateTime.Now),
                            string.Empty, string.Empty, e.AdminUserName, "", string.Empty, string.Empty, myLocation.Latitude.ToString().Replace(",","."), myLocation.Longitude.ToString().Replace(",","."), false));
                } 
            }
        }
        
        // Set only after every status 92 insert has been awaited.
        App.Route.LaveringsStatus = (int)RouteStatus.AFSLUT;
        
        await Navigation.PopAsync(true);
    }

    private async void AdminConfirmPage_AdminConfirmed(object sender, PluklisteEventArgs e)
    {
        //Fjernet plukket
        await PakkeHelper.InsertStatus(new DeliveryPakkeStatus(e.Plukliste.ArtID, "9",
            TELVIDEXHelper.SerializeDate(DateTime.Now), string.Empty, string.Empty, e.AdminUserName, "", string.Empty, string.Empty, CurrentLocation.Latitude.ToString().Replace(",","."), CurrentLocation.Longitude.ToString().Replace(",","."), false));
        
        await RefreshPlukliste();
        picklistView.ItemsSource = PluklisteData;
    }

    private async Task RefreshPlukliste()
    {
        var pluklisten = await PluklisteHelper.GetPlukliste(CurrentRoute.ActualRouteID);
        PluklisteData = new ObservableCollection<Plukliste>(pluklisten);
    }

    private async void btnComplete_Clicked(object sender, EventArgs e)
    {
        // Passes no item, unlike the missing-item popup, because it confirms the whole list.
        AdminConfirmPopup page = new AdminConfirmPopup();
        page.AdminConfirmed += AdminConfirmPage_ListCompleted;
        await MopupService.Instance.PushAsync(page);
    }

    private async void btnStopNrClicked(object sender, EventArgs e)
    {
        try
        {
            var pluklisteItem = (e as TappedEventArgs).Parameter as Plukliste;
            // Sends the inverted flag and stores the value the helper returns, so one tap toggles
            // the item's details.
            pluklisteItem.HideDetails = await PluklisteHelper.UpdateHideDetails(pluklisteItem.ArtID, !pluklisteItem.HideDetails);
            await RefreshPlukliste();
            picklistView.ItemsSource = PluklisteData;
        }
        catch (Exception exception)
        {
            // Failures, including a tap argument that is not TappedEventArgs, are only logged.
            Console.WriteLine(exception.Message);
        }

    }
}
