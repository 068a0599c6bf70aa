/*
 * Shows a photo on a modal page, turning it a quarter turn each time the page appears. Delete asks
 * for confirmation, then raises PhotoDeleted and closes the modal; the page removes no file
 * itself.
 */
using Microsoft.Maui.Storage;
using System;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics.Text;

namespace ValleBex;

public partial class ShowPhotoPage : ContentPage
{
    public FileResult? _fileResult { get; set; }

    public event EventHandler<EventArgs> PhotoDeleted;
    protected virtual void OnPhotoDeleted(EventArgs e)
    {
        PhotoDeleted?.Invoke(this, e);
    }
    public ShowPhotoPage(FileResult image)
    {
        InitializeComponent();

        _fileResult = image;
    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();

        // A new stream is opened on every appearance and captured by the lambda; the constructor
        // must have set _fileResult first.
        var stream = await _fileResult.OpenReadAsync();
        imgControl.Source = ImageSource.FromStream(() => stream);
        // Rotates to 90 degrees over 250 ms; the layout options change only after the animation
        // ends.
        await imgControl.RotateTo(90, 250, Easing.CubicIn);

        imgControl.VerticalOptions = LayoutOptions.CenterAndExpand;
        imgControl.HorizontalOptions = LayoutOptions.CenterAndExpand;

    }

    private async void btnGoBack_Clicked(object? sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }

    private async void btnDelete_Clicked(object? sender, EventArgs e)
    {
        // True only when OK is chosen; cancelling raises nothing and keeps the page open.
        if (await DisplayAlert("Slet?", "Slet billede?", "OK", "Annullér"))
        {
            EventArgs eventArgs = new EventArgs();
            // Subscribers are notified before the modal is popped.
            OnPhotoDeleted(eventArgs);
            await Navigation.PopModalAsync();
        }
    }
}

public class SignedEventargs : EventArgs
{ 
    
}
