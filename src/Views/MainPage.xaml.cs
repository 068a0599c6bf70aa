/*
 * Serves as the login screen and as the place where deliveries that failed to upload earlier are
 * sent again once the device is back on the internet. On appearing it asks for location
 * permission. A user who is already logged in goes straight to RouteOverviewPage (chauffeurs) or
 * WarehousePage; anyone else gets the login form. The login button passes trimmed entries to
 * Login, which checks them with UserHelper, fetches route JSON for chauffeurs and stores the
 * session settings. A connectivity handler, guarded by a one-slot semaphore, walks
 * App.FailedPackages behind a status modal, uploading photos, signatures and defect images along
 * with their status rows.
 */
using ValleBex.Data;
using ValleBex.Helper;
using ValleBex.Model;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System.Net.Http.Json;
using System.Text.Json;

namespace ValleBex
{
  public partial class MainPage : ContentPage
  {
    /// <summary>
    /// A count of one lets only one resend pass run at a time; a second connectivity event waits at
    /// WaitAsync until the first pass pops its modal and releases.
    /// </summary>
    readonly SemaphoreSlim sendingFailedPackages = new SemaphoreSlim(1, 1);

    public MainPage()
		{
			InitializeComponent();

      Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
      // On the "LogOut" message from App, and only after the user confirms, clears the login flag,
      // the auth header and all secure storage, then returns to the root page.
      MessagingCenter.Subscribe<App>(this, "LogOut", async (sender) =>
      {
        if (await DisplayAlert("Log af?", "Er du sikker på at du vil logge af?", "OK", "Annullér"))
        {
          Settings.LoggedIn = false;
          Settings.BasicAuthHeader = string.Empty;
          SecureStorage.RemoveAll();
          await Navigation.PopToRootAsync();
        }
      });
    }

    protected override async void OnAppearing()
    {
      base.OnAppearing();

      On<iOS>().SetUseSafeArea(true);      
      // A denied permission only shows an alert; navigation below still runs.
      var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
      if (status != PermissionStatus.Granted)
      {
        var newStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        if (newStatus != PermissionStatus.Granted)
        {
          // No permission
          await DisplayAlert("Tilladelse mangler", "Du mangler at give tilladelse til lokation", "Ok");
        }
      }

      // Auto-login path: a stored login flag skips the form. The chauffeur branch returns early,
      // so IsBusy is not reset there.
      if (Settings.LoggedIn)
      {
        if (Settings.IsChauffeur)
        {
          var page = new RouteOverviewPage();
          await Navigation.PushAsync(page);
          return;
        }
        else
        {
          await Navigation.PushAsync(new WarehousePage());
        }
      }
      else
      {
        BindingContext = this;
        xUsernameEntry.Focus();
        lblVersion.Text = $"Version {VersionTracking.CurrentVersion}";
      }

      IsBusy = false;
    }

    private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
      // Every change is broadcast with the NetworkAccess name, but resending runs only when access
      // is Internet.
      MessagingCenter.Send(this, "ConnectionStatusChanged", e.NetworkAccess.ToString());      
      if (Connectivity.NetworkAccess == NetworkAccess.Internet)
      {
        App.HasInternet = true;
        await sendingFailedPackages.WaitAsync();
        await Navigation.PushModalAsync(new StatusModal(), true);
        // Iterates a copy so that Remove further down does not break the enumeration.
        foreach (var delivery in App.FailedPackages.ToList())
        {
          try
          {
            #region Billeder
            // Worked example: event ID 20 with at least one barcode holding a DefectPackageImage
            // gives codeOK "19"; without one it stays "20"; any other ID is sent as its own
            // string. Per barcode, a defect image swaps in codeError.
            var codeOK = delivery.SelectedEvent.ID.ToString();
            var codeError = "80";
            if (codeOK == "20")
            {
              if (delivery.ScannedBarcodes.Where(i => i.DefectPackageImage != null).Count() > 0)
              {
                codeOK = "19";
              }
            }

            var location = await Geolocation.GetLastKnownLocationAsync();
            // With no last-known location, 0,0 is used so the status rows still carry coordinates.
            if (location == null)
            {
              location = new Location(0, 0);
            }

            var collis = delivery.ScannedBarcodes;

            if (delivery.Photos != null)
            {
              // Each photo is uploaded once and then gets one InsertStatus per scanned colli, so 2
              // photos and 3 scanned colli give 2 uploads and 6 rows, all of type "1" and carrying
              // that photo's URL.
              foreach (var p in delivery.Photos)
              {
                // The throw lands in the generic catch, so the delivery stays in FailedPackages
                // for the next reconnect.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                  // No internet
                  throw new NoNetworkException();
                }

                var completeUrl = await PakkeHelper.UploadPhoto(delivery.RouteStop.DeliveryID, p);
                foreach(var c in collis)
                {
                  var barcode = c.Barcode;
                  // For event ID 80 the row is keyed by the delivery ID instead of the colli
                  // barcode.
                  if (delivery.SelectedEvent.ID == 80)
                  {
                    barcode = delivery.RouteStop.DeliveryID;
                  }

                  if (c.IsScanned)
                  {
                    var code = codeOK;
                    if (c.DefectPackageImage != null)
                    {
                      code = codeError;
                    }
                    // Commas are replaced with dots so that cultures using a decimal comma still
                    // send coordinates with a dot.
                    await PakkeHelper.InsertStatus(new DeliveryPakkeStatus(barcode, code, TELVIDEXHelper.SerializeDate(DateTime.Now),
                    delivery.Comment, "", Settings.Username, "1", completeUrl, Path.GetFileName(completeUrl), location.Latitude.ToString().Replace(",", "."), location.Longitude.ToString().Replace(",", "."), c.ManuelRegistrering));
                  }
                }
              }

            }
            #endregion
            #region Signatur
            var fullPath = Path.Combine(FileSystem.CacheDirectory, delivery.RouteStop.DeliveryID + PakkeHelper.SignatureFileName);
            // The signature is sent only when the Signature object exists and the cached file
            // named delivery ID plus SignatureFileName is on disk. It goes out as type "2" with
            // SignatureName.
            if (delivery.Signature != null && File.Exists(fullPath))
            {
              if (Connectivity.NetworkAccess == NetworkAccess.None)
              {
                // No internet
                throw new NoNetworkException();
              }

              var completeUrl = await PakkeHelper.UploadSignature(delivery.RouteStop.DeliveryID);
              foreach(var c in collis)
              {
                var barcode = c.Barcode;
                if (delivery.SelectedEvent.ID == 80)
                {
                  barcode = delivery.RouteStop.DeliveryID;
                }

                var code = codeOK;
                if (c.DefectPackageImage != null)
                {
                  code = codeError;
                }

                if (c.IsScanned)
                {
                  await PakkeHelper.InsertStatus(new DeliveryPakkeStatus(barcode, code, TELVIDEXHelper.SerializeDate(DateTime.Now),
                  delivery.Comment, delivery.SignatureName, Settings.Username, "2", completeUrl, Path.GetFileName(completeUrl), location.Latitude.ToString().Replace(",", "."), location.Longitude.ToString().Replace(",", "."), c.ManuelRegistrering));
                }
              }
            }
            #endregion

            #region Defekt

            // Defect images are uploaded one per colli, always with code "80" and the colli's own
            // barcode, whatever the event.
            foreach (var colli in delivery.ScannedBarcodes)
            {
              if (colli.IsScanned && colli.DefectPackageImage != null)
              {
                var completeUrl = await PakkeHelper.UploadPhoto(delivery.RouteStop.DeliveryID, colli.DefectPackageImage);
                await PakkeHelper.InsertStatus(new DeliveryPakkeStatus(colli.Barcode, "80", TELVIDEXHelper.SerializeDate(DateTime.Now),
                  delivery.Comment, delivery.SignatureName, Settings.Username, "1", completeUrl, Path.GetFileName(completeUrl), location.Latitude.ToString().Replace(",", "."), location.Longitude.ToString().Replace(",", "."), colli.ManuelRegistrering));
              }
            }
            #endregion
            
            // Slet ikke opdater status, når man kommer op igen!!!
            delivery.RouteStop.DeliveryStatusID = Convert.ToInt16(delivery.SelectedEvent.ID);
            // The delivery is removed only after every upload above succeeds; any exception leaves
            // it queued.
            App.FailedPackages.Remove(delivery);
          }
          catch (FeatureNotSupportedException fnsEx)
          {
            Console.WriteLine(fnsEx.Message);
          }
          catch (PermissionException pEx)
          {
            Console.WriteLine(pEx.Message);
            // Shows an alert and moves on to the next delivery; this one stays queued.
            await DisplayAlert("Adgang til lokation mangler", "Åbn venligst indstillingerne og tillad at TELVIDEX app'en har adgang til din lokation ved brug.", "OK");
          }
          catch (Exception ex)
          {
            Console.WriteLine(ex.Message);
          }
        }

        // Runs after all queued deliveries have been tried, closing the modal pushed before the
        // loop and letting a waiting pass start.
        await Navigation.PopModalAsync();
        sendingFailedPackages.Release();
      }
      else
      {
        App.HasInternet = false;
      }
    }

    /// <summary>
    /// async void, started by Handle_LogonClicked after it disables the button; the no-network
    /// return and the normal end both re-enable it.
    /// </summary>
    private async void Login(string username, string password)
    {
      if (Connectivity.NetworkAccess == NetworkAccess.None)
      {
        await DisplayAlert("Ingen netværk", "Der er ingen forbindelse til internettet", "OK");
        xLoginButton.IsEnabled = true;
        return;
      }

      IsBusy = true;

      // SignIn returns a plain bool that decides between navigating and showing the invalid-login
      // alert.
      var navigate = UserHelper.SignIn(username, password);
      if (navigate)
      {
        if (Settings.IsChauffeur)
        {
          // Username and hashed password travel as escaped query parameters; the same hash is
          // stored in Settings.Password.
          var uri = new Uri(string.Format(ApiModel.URI + "Rute/Get?username={0}&password={1}", Uri.EscapeDataString(username), Uri.EscapeDataString(TELVIDEXHelper.Hash(password))));
          try
          {
            var httpClient = new HttpClient();
            var json = await httpClient.GetStringAsync(uri);

            // Session settings are written only after the route JSON arrives, and both catches set
            // LoggedIn back to false.
            Settings.LoggedIn = true;
            Settings.FirstTimeLogIn = true;
            Settings.Username = username;
            Settings.Password = TELVIDEXHelper.Hash(password);
            Preferences.Set("username", username);
            var page = new RouteOverviewPage(json);
            await Navigation.PushAsync(page);
            xUsernameEntry.Text = string.Empty;
            xPasswordEntry.Text = string.Empty;
            IsBusy = false;
          }
          catch (JsonException jex)
          {
            Console.WriteLine("JsonException:" + jex.Message);
            Settings.LoggedIn = false;
            IsBusy = false;
            await DisplayAlert("Fejl", jex.Message, "OK");
          }
          catch (Exception ex)
          {
            Console.WriteLine("Exception:" + ex.Message);
            Settings.LoggedIn = false;
            IsBusy = false;
            // The exception message becomes the alert title, above the wrong-credentials text.
            await DisplayAlert(ex.Message, "Du har indtastet forkert brugernavn eller kodeord. Prøv venligst igen.", "OK");
          }
        }
        else
        {
          xUsernameEntry.Text = string.Empty;
          xPasswordEntry.Text = string.Empty;

          await Navigation.PushAsync(new WarehousePage());
        }
      }
      else
      {
        await DisplayAlert("Ugyldigt login", "Du har indtastet forkert brugernavn eller kodeord. Prøv venligst igen.", "OK");
      }

      xLoginButton.IsEnabled = true;
      IsBusy = false;
    }

    private void Handle_LogonClicked(object sender, EventArgs e)
    {
      // Both fields must be non-empty, otherwise the click does nothing and the button stays
      // enabled.
      if(!string.IsNullOrEmpty(xUsernameEntry.Text) && !string.IsNullOrEmpty(xPasswordEntry.Text))
      {
        xLoginButton.IsEnabled = false;
        Login(xUsernameEntry.Text.Trim(), xPasswordEntry.Text.Trim());
      }      
    }
  }
}
