/*
 * Shows the saved username and a network icon in a header, and handles logout. Connectivity
 * changes update the icon only between Loaded and Unloaded; logout clears stored credentials and
 * returns to the root page.
 */
using ValleBex.Data;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace ValleBex;

public partial class HeaderControl : ContentView
{
    public HeaderControl()
	{
		InitializeComponent();
        // Read once at construction; later username changes won't show until the header is
        // rebuilt.
        lblUserName.Text = Preferences.Get("username", "(ukendt)");

        Loaded += (sender, e) =>
        {
            // Subscribing here, paired with Unloaded, stops the static event from keeping removed
            // headers alive.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // Sets the current state, since the event fires only on changes.
            imgConnectionStatus.Source = Connectivity.NetworkAccess == NetworkAccess.None ? "not_connected" : "connected";
        };
        Unloaded += (sender, e) => Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
    }

    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        // Check for internet connectivity
        if (e.NetworkAccess == NetworkAccess.None)
        {
            // No internet connection available
            imgConnectionStatus.Source = "not_connected";
        }
        else
        {
            // Internet connection available
            imgConnectionStatus.Source = "connected";
        }
    }

    private async void Logout_Tapped(object sender, EventArgs e)
    {
        // DisplayAlert returns true only for OK.
        if (await App.Current.MainPage.DisplayAlert("Log af?", "Er du sikker på at du vil logge af?", "OK", "Annullér"))
        {
            Settings.LoggedIn = false;
            Settings.BasicAuthHeader = string.Empty;
            SecureStorage.RemoveAll();
            await Navigation.PopToRootAsync();
        }
    }

    public void SetNoConnection()
    {
        // Callers can force this icon; the next connectivity change overwrites it.
        imgConnectionStatus.Source = "not_connected";
    }
}
