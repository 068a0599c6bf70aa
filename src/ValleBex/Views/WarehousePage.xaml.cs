/*
 * Warehouse start page that shows the app version and, each time it appears, asks for camera and
 * storage-write permission and loads delivery statuses. Each button opens a modal scanner page in
 * its own scan mode, and logging out pops this page.
 */
using ValleBex.Helper;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace ValleBex;

public partial class WarehousePage : ContentPage
{
	public WarehousePage()
	{
		InitializeComponent();

		// Keeps content inside the iOS safe area; it has no effect on other platforms.
		this.On<iOS>().SetUseSafeArea(true);

		lblVersion.Text = "Version " + VersionTracking.CurrentVersion + " build " + VersionTracking.CurrentBuild;
	}
	protected async override void OnAppearing()
	{
		base.OnAppearing();
		// Runs on every appearance, so it checks again after a scanner closes; a refusal only
		// shows an alert.
		if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
		{
			if (await Permissions.RequestAsync<Permissions.Camera>() != PermissionStatus.Granted)
			{
				// request permissions, app is useless without camera
				await DisplayAlert("Tilladelse mangler", "Du mangler at give tilladelse til kamera", "Ok");
			}
		}

		// The request result is ignored, so a refusal here is silent.
		if (await Permissions.CheckStatusAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
		{
			await Permissions.RequestAsync<Permissions.StorageWrite>();
		}

		try
		{
			// Only a missing network is caught; any other exception escapes this async void
			// method.
			await DeliveryStatusHelper.LoadDeliveryStatuses();
		}
		catch (NoNetworkException)
		{
			await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
		}

	}


	private async void OnLogout(object sender, EventArgs e)
	{
		await Navigation.PopAsync();
	}

	private void default_clicked(object sender, EventArgs e)
	{
	}

	#region Button clicks 

	private async void btnScanReceive_Clicked(object sender, EventArgs e)
	{
		await Navigation.PushModalAsync(new DLScannerPage(DLScanType.Receive));
	}

	private async void btnLookUp_Clicked(object sender, EventArgs e)
	{
		await Navigation.PushModalAsync(new DLScannerPage(DLScanType.Lookup));
	}

	private async void btnScanReturn_Clicked(object sender, EventArgs e)
	{
		await Navigation.PushModalAsync(new DLScannerPage(DLScanType.Return));
	}

	private async void btnScanDamaged_Clicked(object sender, EventArgs e)
	{
		await Navigation.PushModalAsync(new DLScannerPage(DLScanType.Damage));
	}

	private async void RunningScan_Tapped(object sender, EventArgs e)
	{
		await Navigation.PushModalAsync(new DLScannerPage(DLScanType.RunningScan));
	}
	#endregion

}
