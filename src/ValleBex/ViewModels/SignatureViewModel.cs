/*
 * Backs the signature screen. On construction it copies the current package from the delivery
 * service and builds the sentence the recipient signs, using the counts of scanned and damaged
 * colli. SaveSignature requires a recipient name, captures the screen as a JPEG in the cache
 * directory, and stores the image and the name on the service's current package. The service must
 * already hold a package with barcodes and a route stop before this view model is created.
 */
using ValleBex.Helper;
using ValleBex.Interfaces.Services;
using ValleBex.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using System.Linq;

namespace ValleBex.ViewModels
{
    public partial class SignatureViewModel : ObservableObject
    {
        private readonly IDeliveryService _deliveryService;

        [ObservableProperty]
        private bool _showCommentText;
        [ObservableProperty]
        private string _signFor;
        [ObservableProperty]
        private DeliveryDataPackage _currentDeliveryDataPackage;
        [ObservableProperty]
        private string _recipientName;

        public SignatureViewModel(IDeliveryService deliveryService)
        {
            _deliveryService = deliveryService;

            // ScannedBarcodes must be non-null here, because SetSignFor enumerates it right away.
            CurrentDeliveryDataPackage = _deliveryService.CurrentDeliveryDataPackage;
            SetSignFor();
        }

        private void SetSignFor()
        {
            // Damage is counted from colli that have a defect image, scanned or not. The package
            // count uses only scanned colli.
            int colliesWithDamage = CurrentDeliveryDataPackage.ScannedBarcodes.Where(i => i.DefectPackageImage is not null).Count();
            int numberOfItemsScanned = CurrentDeliveryDataPackage.ScannedBarcodes.Where(i => i.IsScanned).Count();

            // The text is a format template, and string.Format fills {0}, {1} and {2} at the end.
            // For example, 1 scanned and 0 damaged gives "Modtagelse af 1 pakke, uden synlige
            // skader".
            SignFor = "Modtagelse af {0} pakker";
            if (numberOfItemsScanned == 1)
            {
                SignFor = "Modtagelse af {0} pakke";
            }

            if (colliesWithDamage > 0)
            {
                SignFor += ", heraf {1} med synlige skader";
            }
            else
            {
                SignFor += ", uden synlige skader";
            }
            
            // The comment is appended after two line breaks only when ShowCommentText is true at
            // the moment this runs.
            if (ShowCommentText)
            {
                SignFor += "\r\n\r\n{2}";
            }

            // string.Format ignores arguments the template does not reference, so the comment is
            // dropped when {2} is absent. For example, 3 scanned and 1 damaged gives "Modtagelse
            // af 3 pakker, heraf 1 med synlige skader".
            SignFor = string.Format(SignFor, numberOfItemsScanned, colliesWithDamage, App.CurrentDeliveryDataPackage.Comment);

        }

        [RelayCommand]
        public async void SaveSignature()
        {
            // A missing name shows an alert and returns, so the package is left unchanged.
            if (string.IsNullOrEmpty(RecipientName))
            {
                await App.Current.MainPage.DisplayAlert("Modtagernavn mangler", "Indtast modtagerens navn eller nulstil signaturen", "OK");
                return;
            }

            DeliveryDataPackage currentPackage = _deliveryService.CurrentDeliveryDataPackage;
            // The whole screen is captured, so the saved image holds whatever is visible at that
            // moment.
            ImageSource savedSignature = await TakeScreenshot();
            currentPackage.Signature = new Image { Source = savedSignature };
            _deliveryService.CurrentDeliveryDataPackage.SignatureName = RecipientName;
        }

        private async Task<ImageSource> TakeScreenshot()
        {
            // JPEG quality 40 keeps the cached file small.
            IScreenshotResult screenshot = await Screenshot.Default.CaptureAsync();
            using Stream stream = await screenshot.OpenReadAsync(ScreenshotFormat.Jpeg, 40);

            // The file name is the stop's DeliveryID followed by PakkeHelper.SignatureFileName.
            // File.Create overwrites any file of that name, so a repeated save for the same stop
            // replaces the earlier file.
            string saveLocation = Path.Combine(FileSystem.CacheDirectory, _deliveryService.CurrentDeliveryDataPackage.RouteStop.DeliveryID + PakkeHelper.SignatureFileName);

            ImageSource screenCapture = ImageSource.FromFile(saveLocation);

            using (FileStream fileStream = File.Create(saveLocation))
            {
                await stream.CopyToAsync(fileStream);
            }
            return screenCapture;
        }
    }
}
