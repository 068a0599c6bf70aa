using ValleBex.Model;
using Microsoft.Maui.Devices.Sensors;
using Mopups.Services;
using Plugin.Maui.Audio;
using Plugin.Media;
using System.Globalization;
using System.Reflection;
using ZXing.Net.Maui;
using Microsoft.Maui.Dispatching;

namespace ValleBex;

public partial class QuickScanPage : ContentPage
{
  

    public Delivery CurrentDelivery { get; set; }

    private IAudioPlayer audioPlayer;
    private Stream beepStream;


    public QuickScanPage()
	{
		InitializeComponent();
        Camera.Options = new BarcodeReaderOptions
        {
            Formats = BarcodeFormats.OneDimensional,
            Multiple = false,
            AutoRotate = false,
            TryHarder = true
        };
        chkUseExternalScanner.IsChecked = Data.Settings.UseExternalScanner;
        SetScannerControls();
    }
    private Stream? GetStreamFromFile(string filename)
    {
        var assembly = typeof(App).GetTypeInfo().Assembly;
        return assembly.GetManifestResourceStream(filename);


    }
    
    private void CameraView_OnDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        
        Camera.IsDetecting = false;
        if (e.Results == null)
        {
            Camera.IsDetecting = true;
            return;
        }
        this.Dispatcher.DispatchAsync(async () =>
        {
            
#if DEBUG
            
            Console.WriteLine($"{e.Results.First().Value}");
#endif
                CompleteScan(e.Results.FirstOrDefault().Value); 

            await Task.Delay(TimeSpan.FromSeconds(1));
            IAudioManager audioManager = AudioManager.Current;
            audioPlayer?.Dispose();
            beepStream?.Dispose();
            beepStream = await FileSystem.OpenAppPackageFileAsync("beep.mp3");
            audioPlayer = audioManager.CreatePlayer(beepStream);
            audioPlayer.Play();
            Vibration.Default.Vibrate();
            Camera.IsDetecting = true;
        });


    }

    private async void CompleteScan(string result)
    {
        
       
        try
        {
            CurrentDelivery = await Helper.DeliveryHelper.GetDelivery(result);
        }
        catch (NoNetworkException)
        {
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
            return;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Fejl", ex.Message, "OK");
            return;
        }
        
        if (CurrentDelivery != null)
        {
            
            
            Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");

                var culture = CultureInfo.CreateSpecificCulture("da-DK");
                

                lblRouteRef.Text = CurrentDelivery.RouteRef;
                lblStopNo.Text = CurrentDelivery.StopNr.ToString();
                lblDeliveryDate.Text = CurrentDelivery.Date.ToShortDateString();
                lblColli.Text = CurrentDelivery.Colli.ToString();
                lblWeight.Text = $"{CurrentDelivery.Weight.ToString("N4", culture)} Kg";
                lblVolume.Text = $"{CurrentDelivery.Volume.ToString("N4", culture)} M2";
                scanDamagedButton.IsVisible = true;
            });

            try
            {
                Location? location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    location = new Location(0, 0);
                }

                await Helper.PakkeHelper.InsertStatus(new DeliveryPakkeStatus(CurrentDelivery.PakkeId, "91",Helper.TELVIDEXHelper.SerializeDate(DateTime.Now),string.Empty,string.Empty,Data.Settings.Username, 0.ToString(),string.Empty,string.Empty,
                  location.Latitude.ToString().Replace(",", "."), location.Longitude.ToString().Replace(",", "."),true));
            }
            catch(Exception fail)
            {
                System.Console.WriteLine(fail.Message);
            }
        }
        else
        {
            Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
            {
                lblRouteRef.Text = "PAKKE IKKE FUNDET";
                lblStopNo.Text = string.Empty;
                lblDeliveryDate.Text = string.Empty;
                lblColli.Text = string.Empty;
                lblWeight.Text = string.Empty;
                lblVolume.Text = string.Empty;
                scanDamagedButton.IsVisible = false;
            });
        }


    }



    private async void btnGoBack_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void ChangeWeight_Tapped(object sender, EventArgs e)
    {
        ValueChangePopup popup = new ValueChangePopup(ChangeValueType.Weight,CurrentDelivery.Weight);
        popup.ValueChanged += Popup_ValueChanged;
        await MopupService.Instance.PushAsync(popup);
    }

    private async void ChangeVolume_Tapped(object sender, EventArgs e)
    {
        ValueChangePopup popup = new ValueChangePopup(ChangeValueType.Volume, CurrentDelivery.Volume);
        popup.ValueChanged += Popup_ValueChanged;
        await MopupService.Instance.PushAsync(popup);
    }

    private async void Popup_ValueChanged(object? sender, ValueChangedEventArgs e)
    {
        if (Connectivity.NetworkAccess == NetworkAccess.None)
        {
            await DisplayAlert("Ingen netværk", "Der er ingen forbindelse til internettet", "OK");
            return;
        }

        var culture = CultureInfo.CreateSpecificCulture("da-DK");
        if(e.ChangeValueType == ChangeValueType.Volume)
        {
            
            CurrentDelivery.Volume = e.NewValue;

            lblVolume.Text = $"{e.NewValue.ToString("N4", culture)} M2";
        }
        else
        {
           
            CurrentDelivery.Weight = e.NewValue;
            lblWeight.Text = $"{e.NewValue.ToString("N4", culture)} Kg";

        }
        Helper.PakkeHelper.Update(CurrentDelivery);
        
    }

    private async void ScanDamagedPackage(object sender, EventArgs e)
    {
        Location location = new Location(0, 0);
        try
        {
            location = await Geolocation.GetLastKnownLocationAsync();
            if (location == null)
            {
                location = new Location(0, 0);
            }
        }
        catch
        {

        }
        if (!CrossMedia.Current.IsTakePhotoSupported)
        {

            await this.DisplayAlert("Tilladelse mangler", "Vi mangler tilladelse til at bruge dit kamera", "Ok");
            return;
        }
        try
        {
            var photo = await MediaPicker.CapturePhotoAsync();
            if (photo != null)
            {
                var filePath = await Helper.PakkeHelper.UploadPhoto(CurrentDelivery.PakkeId, photo);

                await Helper.PakkeHelper.InsertStatus(new DeliveryPakkeStatus(CurrentDelivery.PakkeId, "80", Helper.TELVIDEXHelper.SerializeDate(DateTime.Now), string.Empty, string.Empty, Data.Settings.Username, 1.ToString(), filePath, System.IO.Path.GetFileName(filePath),
                    location.Latitude.ToString().Replace(",", "."), location.Longitude.ToString().Replace(",", "."), false));
            }
        }
        catch (PermissionException)
        {
            await this.DisplayAlert("Tilladelse mangler", "Vi mangler tilladelse til at bruge dit kamera", "Ok");
        }
        catch (NoNetworkException)
        {
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
        }

    }

    private void chkUseExternalScanner_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        Data.Settings.UseExternalScanner = chkUseExternalScanner.IsChecked;
        Camera.IsDetecting = !chkUseExternalScanner.IsChecked;
        SetScannerControls();
    }

    private void txtBarcode_Completed(object sender, EventArgs e)
    {
        if(!string.IsNullOrEmpty(txtBarcode.Text))
        {
            CompleteScan(txtBarcode.Text);
            txtBarcode.CursorPosition = 0;
            txtBarcode.SelectionLength = txtBarcode.Text != null ? txtBarcode.Text.Length : 0;
        }       
    }

    private void SetScannerControls()
    {
        cameraView.IsVisible = !chkUseExternalScanner.IsChecked;
        Camera.IsDetecting = cameraView.IsVisible;
        
        stackBarcode.IsVisible = chkUseExternalScanner.IsChecked;
        if (chkUseExternalScanner.IsChecked)
        {
            txtBarcode.Focus();
            txtBarcode.BackgroundColor = Colors.Green;
            txtBarcode.Placeholder = "Klar til skanning";
        }
    }

    private void txtBarcode_Focused(object sender, FocusEventArgs e)
    {
        txtBarcode.BackgroundColor = Colors.Green;
        txtBarcode.Placeholder = "Klar til skanning";
    }

    private void txtBarcode_Unfocused(object sender, FocusEventArgs e)
    {
        txtBarcode.BackgroundColor = Colors.Red;
        txtBarcode.Placeholder = "Klik her for aktivere skanner";
    }

    private void Camera_Loaded(object sender, EventArgs e)
    {
       
    }
}
