/*
 * Collects photos for the current delivery: the user picks or captures images, sees them two per
 * row in a grid, and can open one in ShowPhotoPage to delete it. The shared list _photos is the
 * only source for the grid; every change inserts at index 0 or removes by index, then rebuilds the
 * whole grid through BindPhotoGrid, which also refreshes the required-count label. The grid is
 * first built on the first appearance, and the list is handed back to
 * App.CurrentDeliveryDataPackage.Photos whenever the page disappears.
 */
namespace ValleBex;

public partial class PhotoPage : ContentPage
{
    public event EventHandler<PhotosTakenEventargs> PhotosTaken;

    protected virtual void OnPhotosTaken(PhotosTakenEventargs e)
    {
        PhotosTaken?.Invoke(this, e);
    }

    public List<FileResult> _photos { get; set; }

    public bool _changesMade { get; set; }

    public Image ChosenPhoto { get; set; }

    public bool _photoGridBoundOnce { get; set; }

    public PhotoPage(List<FileResult> photos)
	{
		InitializeComponent();
		_photos = photos;
		_changesMade = false;
        _photoGridBoundOnce = false;
		Title = "Billeder";
        // Besides setting the label, this replaces a null list with an empty one, so _photos is
        // non-null once construction ends.
        SetRequiredInfoLabel();
    }

    protected override async void OnAppearing()
    {
		base.OnAppearing();

        // The flag stops a rebuild each time the page reappears, such as after the modal
        // ShowPhotoPage closes; the handlers already rebuild after their own changes.
        if (!_photoGridBoundOnce)
        {
            await BindPhotoGrid();
            _photoGridBoundOnce = true;
        }
    }

    async void btnPickPhoto_Clicked(object sender, EventArgs e)
    {
        var photo = await MediaPicker.PickPhotoAsync(new()
        {
            Title = "Vælg billede"
        });

        if (photo != null)
        {
            if (_photos == null)
            {
                _photos = new List<FileResult>();
            }
            // Inserting at the front shifts the index of every existing photo, so the grid must be
            // rebuilt to renumber the StyleId values.
            _photos.Insert(0, photo);
            await BindPhotoGrid();
        }
    }

    protected override void OnDisappearing()
    {
		base.OnDisappearing();
        // Stores the same list reference, so the package sees later changes to this list too.
        App.CurrentDeliveryDataPackage.Photos = _photos;
    }

    async void btnTakePhoto_Clicked(object sender, EventArgs e)
    {
        _changesMade = true;

        try
        {
            if (!Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Tilladelse mangler", "Vi mangler tilladelse til at bruge dit kamera", "Ok");
                return;
            }

            var photo = await MediaPicker.CapturePhotoAsync();

            if (photo != null)
            {
                if (_photos == null)
                {
                    _photos = new List<FileResult>();
                }

                // Coordinates are only filled when either one is empty; if no last known location
                // exists they stay empty.
                if (string.IsNullOrEmpty(App.CurrentDeliveryDataPackage.Latitude) || string.IsNullOrEmpty(App.CurrentDeliveryDataPackage.Longitude))
                {
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        App.CurrentDeliveryDataPackage.Latitude = location.Latitude.ToString();
                        App.CurrentDeliveryDataPackage.Longitude = location.Longitude.ToString();
                    }
                }

                _photos.Insert(0, photo);
                await BindPhotoGrid();
            }
        }
        catch (Plugin.Media.Abstractions.MediaPermissionException)
        {
            await DisplayAlert("Ingen adgang til kamera", "Du har ikke givet adgang til kameraet. Gå til indstillinger og giv adgang til kameraet.", "OK").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Fejl", $"{ex.Message}", "OK").ConfigureAwait(true);
        }
    }

    private async Task<bool> BindPhotoGrid()
    {
        if (_photos == null)
        {
            return false;
        }

        photoGrid.Children.Clear();
        photoGrid.RowDefinitions.Clear();

        // One recognizer is shared by all images; the handler tells them apart through the sender.
        TapGestureRecognizer tapShowPictureGesture = new();
        tapShowPictureGesture.Tapped += ShowPictureGesture_Tapped;

        int cnt = 0;
        foreach (FileResult photo in _photos)
        {
            Image imgCtrl = new Image();
            // StyleId holds the image's index in _photos, which the tap and delete handlers read
            // back.
            imgCtrl.StyleId = cnt.ToString();
            var stream = await photo.OpenReadAsync();
            imgCtrl.Source = ImageSource.FromStream(() => stream);
            imgCtrl.VerticalOptions = LayoutOptions.StartAndExpand;
            imgCtrl.GestureRecognizers.Add(tapShowPictureGesture);

            // Two images per row: cnt 0 and 1 go to row 0 in columns 0 and 1, cnt 2 starts row 1
            // in column 0. A 220-high row is added only on even counts, so an odd total leaves the
            // last row half filled.
            var rowIndex = cnt / 2;
            imgCtrl.SetValue(Grid.RowProperty, rowIndex);

            if (cnt % 2 == 0)
            {
                RowDefinition newRow = new RowDefinition();
                newRow.Height = new GridLength(220);
                photoGrid.RowDefinitions.Add(newRow);
                imgCtrl.SetValue(Grid.ColumnProperty, 0);
            }
            else
            {
                imgCtrl.SetValue(Grid.ColumnProperty, 1);
            }

            photoGrid.Children.Add(imgCtrl);
            cnt++;
        }
        
        SetRequiredInfoLabel();
        return true;
    }

    async void ShowPictureGesture_Tapped(object sender, EventArgs e)
    {
        ChosenPhoto = sender as Image;
        // The index stays correct only because every change to _photos rebuilds the grid.
        int photoIndex = Convert.ToInt16(ChosenPhoto.StyleId);
        var showPage = new ShowPhotoPage(_photos[photoIndex]);
        showPage.PhotoDeleted += ShowPhoto_PhotoDeleted;

        await Navigation.PushModalAsync(showPage);
    }

    private async void ShowPhoto_PhotoDeleted(object sender, EventArgs e)
    {
        // ChosenPhoto comes from the last tap; it is cleared afterwards so a repeated event
        // removes nothing more.
        if (ChosenPhoto != null)
        {
            _changesMade = true;
            _photos.RemoveAt(Convert.ToInt16(ChosenPhoto.StyleId));
            await BindPhotoGrid();
        }
        ChosenPhoto = null;
    }
       
    async void btnGoBack_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void SetRequiredInfoLabel()
    {
        if (_photos == null)
        {
            _photos = new List<FileResult>();
        }

        // Required count is 0 with no selected event or when it needs no photo, otherwise the
        // route stop's count if SenderPhotos is set, else 1. With 1 photo of 3 required the label
        // is red; at 3 of 3 it turns green.
        int customerRequirePhotoAmount = 0;
        if (App.CurrentDeliveryDataPackage.SelectedEvent != null && App.CurrentDeliveryDataPackage.SelectedEvent.RequirePhoto == true)
        {
            if (App.CurrentDeliveryDataPackage.SelectedEvent.SenderPhotos)
            {
                customerRequirePhotoAmount = App.CurrentDeliveryDataPackage.RouteStop.AntalBillederKrævet;
            }
            else
            {
                customerRequirePhotoAmount = 1;
            }
        }
        
        lblRequiredPhotos.IsVisible = customerRequirePhotoAmount > 0;
        lblRequiredPhotos.Text = $"{_photos.Count} ud af {customerRequirePhotoAmount} påkrævede antal billeder";
        lblRequiredPhotos.TextColor = _photos.Count < customerRequirePhotoAmount ? Colors.Red : Colors.Green;
    }
}
