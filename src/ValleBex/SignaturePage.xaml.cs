/*
 * Lets a receiver sign for a delivery, working on the shared App.CurrentDeliveryDataPackage. When
 * the page appears it fills a summary label from the package's scanned and damaged counts. Leaving
 * the page through the back handler runs SaveSignature, and the page pops only if that returns
 * true. A save with strokes on the pad requires a printed name. It writes a JPEG screenshot to the
 * cache, stores the image, name and location on the package, then raises Signed.
 */
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading.Tasks;
using ValleBex.Helper;
using ValleBex.ViewModels;
using CommunityToolkit.Maui.Views;
using SkiaSharp;

namespace ValleBex;

public partial class SignaturePage
{
    private readonly SignatureViewModel _viewModel;

    /// <summary>
    /// Raised with empty arguments, and only after SaveSignature has stored the signature fields on
    /// the package.
    /// </summary>
    public event EventHandler<SignedEventargs> Signed;

    protected virtual void OnSigned(SignedEventargs e)
    {
        Signed?.Invoke(this, e);
    }
    /// <summary>
    /// Gets or sets a value indicating whether the comment text should be displayed.
    /// </summary>
    /// <remarks>
    /// When set to true, the comment text may be shown in the UI. 
    /// Default is <c>false</c>.
    /// </remarks>
    public bool ShowCommentText { get; set; }

    /// <summary>
    /// The nav-bar back button is hidden, so the page is left through btnGoBack_Clicked or the
    /// hardware back key, and both go through the saving OnBackButtonPressed.
    /// </summary>
    public SignaturePage(bool showCommentText)
    {
        InitializeComponent();
        ShowCommentText = showCommentText;
        Title = "Underskrift";

       NavigationPage.SetHasBackButton(this, false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        MessagingCenter.Send<App, string>((App)Application.Current, "AllowLandscape", string.Empty);

        // Placeholders are {0} scanned count, {1} damaged count and {2} package comment. For
        // example, 3 scanned with 1 damaged gives "Modtagelse af 3 pakker, heraf 1 med synlige
        // skader".
        String SignaturText = "Modtagelse af {0} pakker";
        // Damaged packages are counted over all barcodes with a defect image, whether or not they
        // are marked scanned.
        int AntalMedSkade = App.CurrentDeliveryDataPackage.ScannedBarcodes.Where(i => i.DefectPackageImage != null).Count();
        int AntalPakker = App.CurrentDeliveryDataPackage.ScannedBarcodes.Where(i => i.IsScanned).Count();

        if (AntalPakker == 1)
        {
            SignaturText = "Modtagelse af {0} pakke";
        }
         
        if (AntalMedSkade > 0)
        {
            SignaturText +=  ", heraf {1} med synlige skader";
        }
        else
        {
            SignaturText += ", uden synlige skader";
        }
        if (ShowCommentText)
        {
           SignaturText += "\r\n\r\n{2}";
        }
        // String.Format ignores arguments whose placeholders were not appended, so {1} and {2} may
        // be absent.
        lblSignFor.Text = String.Format(SignaturText, AntalPakker, AntalMedSkade, App.CurrentDeliveryDataPackage.Comment);

        if (App.CurrentDeliveryDataPackage!=null)
        {
            txtPrintedSignature.Text = App.CurrentDeliveryDataPackage.SignatureName == null? string.Empty : App.CurrentDeliveryDataPackage.SignatureName;
        }
    }

    async Task<bool> SaveSignature()
    {
        // With no strokes nothing is stored and true is returned, so back navigation still
        // proceeds.
        if (MainSignaturePad.Lines.Count() > 0)
        {

            try
            {
 
              
                var location = await Geolocation.Default.GetLocationAsync();
                // A missing printed name aborts with false, which keeps the page open.
                if (string.IsNullOrEmpty(txtPrintedSignature.Text))
                {
                    await DisplayAlert("Modtagernavn mangler", "Indtast modtagerens navn eller nulstil signaturen", "OK");
                    return false;
                }
                // The stored signature is a capture of the whole screen, encoded as JPEG at
                // quality 40.
                var screenShot = await Screenshot.Default.CaptureAsync();
                using var imgStream = await screenShot.OpenReadAsync(ScreenshotFormat.Jpeg, quality:40);

                // The file is named per delivery ID, so File.Create overwrites an earlier capture
                // for the same delivery.
                string fileName = Path.Combine(FileSystem.CacheDirectory, App.CurrentDeliveryDataPackage.RouteStop.DeliveryID + PakkeHelper.SignatureFileName);

                var screenCapture = ImageSource.FromFile(fileName);

                using (var fileStream = System.IO.File.Create(fileName))
                {
                   await imgStream.CopyToAsync(fileStream);
                }


                Image signature = new Image();
                signature.Source = screenCapture;
                App.CurrentDeliveryDataPackage.Signature = signature;
                App.CurrentDeliveryDataPackage.SignatureName = txtPrintedSignature.Text; 
                App.CurrentDeliveryDataPackage.Longitude = location?.Longitude.ToString();
                App.CurrentDeliveryDataPackage.Latitude = location?.Latitude.ToString();

                SignedEventargs args = new SignedEventargs() { };
                OnSigned(args);
                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                await DisplayAlert("Fejl", $"{ex.Message}", "OK");
                return false;
            }
        }
        return true;
    }

    private void btnGoBack_Clicked(object sender, EventArgs e)
    {
        OnBackButtonPressed();
    }

    /// <summary>
    /// Finds the bounding box of all pixels with alpha above zero and copies that region into a new
    /// bitmap.
    /// </summary>
    public static SKBitmap CropBitmap(SKBitmap bitmap)
    {
        int left = bitmap.Width;
        int top = bitmap.Height;
        int right = -1; // Start with invalid values
        int bottom = -1; // Start with invalid values

        // Scan for non-transparent pixels (not completely transparent)
        for (int y = 0; y < bitmap.Height; y++)
        {
            for (int x = 0; x < bitmap.Width; x++)
            {
                if (bitmap.GetPixel(x, y).Alpha > 0)
                {
                    if (x < left) left = x;
                    if (x > right) right = x;
                    if (y < top) top = y;
                    if (y > bottom) bottom = y;
                }
            }
        }

        // Handle edge case if all pixels are transparent
        if (right == -1 || bottom == -1)
        {
            // Return a minimal result (e.g., 1x1 transparent bitmap)
            return new SKBitmap(1, 1, isOpaque: false);
        }

        // Calculate the cropped dimensions
        int width = right - left + 1;
        // Bounds are inclusive. Columns 2 to 5 give a width of 4.
        int height = bottom - top + 1;

        // Create a new bitmap and copy the pixels
        SKBitmap croppedBitmap = new SKBitmap(width, height, isOpaque: false);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                croppedBitmap.SetPixel(x, y, bitmap.GetPixel(left + x, top + y));
            }
        }

        return croppedBitmap;
    }

    protected override bool OnBackButtonPressed()
    {
        // Saving is async, so it is dispatched and true is returned at once to suppress default
        // back navigation. The pop happens later, only on a successful save.
        Dispatcher.Dispatch(async () =>
        {
            bool ret = await SaveSignature();
            if (ret)
            {
                await Navigation.PopAsync();
            }

        });
        
        return true;

    }

    /// <summary>
    /// Clears both inputs and the stored signature and name, but leaves the saved location and
    /// cache file in place.
    /// </summary>
    private void btnResetPrintedSignature_Clicked(object sender, EventArgs e)
    {
        this.txtPrintedSignature.Text = string.Empty;
        MainSignaturePad.Clear();
        App.CurrentDeliveryDataPackage.Signature = null;
        App.CurrentDeliveryDataPackage.SignatureName = null;
    }
}
