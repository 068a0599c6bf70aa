/*
 * Shows the signed-in user's routes as a list. The page is refilled each time it appears and on
 * pull-to-refresh. Route stops are fetched through RouteHelper, grouped into one Route per
 * ActualRouteId and given a status fetched per route before the list is bound. Tapping a route
 * opens a details page with a copy of it. Logout clears the login flag and pops back. The
 * quick-scan and history buttons check for network access before navigating.
 */
using System.Collections.ObjectModel;
using ValleBex.Helper;
using ValleBex.Model;
using ValleBex.Data;
using Mopups.Services;
using ZXing;
using System.Linq;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace ValleBex;

public partial class RouteOverviewPage : ContentPage
{
    ObservableCollection<RouteStop> routeStopList;
    private string response;

    private const string DELIVERED = "leveret";
    private const string PLANNED = "ruteplanlagt";
    private const string PUT_NO_RECEIPT = "sat u/kvittering";
    private const string ARRIVAL_TERMINAL = "ankomst terminal";

    public RouteOverviewPage()
	{
        InitializeComponent();

        On<iOS>().SetUseSafeArea(true);
        lblVersion.Text = "Version " + VersionTracking.CurrentVersion;
        // Pull-to-refresh runs through this command rather than an event, so
        // RouteListView_Refreshing must reset IsRefreshing itself to stop the spinner.
        RouteListView.RefreshCommand = new Command(async () => await RouteListView_Refreshing());
    }

    public RouteOverviewPage(string response)
    {
        InitializeComponent();
        // Stored on the instance but not read anywhere on this page.
        this.response = response;
        On<iOS>().SetUseSafeArea(true);
        lblVersion.Text = $"Version {VersionTracking.CurrentVersion}";
        RouteListView.RefreshCommand = new Command(async () => await RouteListView_Refreshing());
    }

    protected async override void OnAppearing()
    {
        try
        {
            base.OnAppearing();

            IsBusy = false;

            // A null AllRouteStops after the fetch is handled as a lost session, so the page logs
            // out instead of showing an empty list.
            await RouteHelper.FetchAllUsersRouteStops();

            if (RouteHelper.AllRouteStops == null)
            {
                await DoTheLogout();
                return;
            }

            this.routeStopList = new ObservableCollection<RouteStop>(RouteHelper.AllRouteStops);

            await GroupRoutesByDateAndRouteRef();

        }
        catch (NoNetworkException)
        {
            headerControl.SetNoConnection();
            await DisplayAlert("", $"Ingen forbindelse til internettet", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }
    private async void OnLogout(object sender, EventArgs e)
    {
        if (await DisplayAlert("Log af", "Er du sikker på at du vil logge af?", "Ja", "Nej"))
        {
            await DoTheLogout();
        }
    }
    private async Task DoTheLogout()
    {
        // The flag is cleared before popping, so whichever page is shown next already sees the
        // user as logged out.
        Settings.LoggedIn = false;
        await Navigation.PopAsync();
    }
    private async Task RouteListView_Refreshing()
    {
        try
        {
            await RouteHelper.FetchAllUsersRouteStops();
            this.routeStopList = new ObservableCollection<RouteStop>(RouteHelper.AllRouteStops);
            await GroupRoutesByDateAndRouteRef();
        }
        catch (NoNetworkException)
        {
            headerControl.SetNoConnection();
            await DisplayAlert("", $"Ingen forbindelse til internettet", "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Fejl", ex.Message, "OK");
        }
        finally
        {
            // Runs on success and on failure, so the refresh indicator never stays spinning.
            RouteListView.IsRefreshing = false;
            IsBusy = false;
        }
    }
    private async Task GroupRoutesByDateAndRouteRef()
    {
        try
        {
            // Each route's header values come from the first stop in its group. NumberOfStops
            // counts distinct destinations, not stops. For example, stops for one route going to
            // A, A and B give NumberOfStops 2.
            var results = routeStopList.GroupBy(route => route.ActualRouteId)
                                   .Select(stop => new ValleBex.Model.Route
                                   {
                                       RouteRef = stop.First().RouteRef,
                                       DeliveryDate = stop.First().Date,
                                       ActualRouteID = stop.First().ActualRouteId,
                                       NumberOfStops = stop.GroupBy(i => i.DestName).Count(),
                                       StartTime = stop.First().Startrute,
                                       EndTime = stop.First().SlutRute,
                                   });

            ObservableCollection<ValleBex.Model.Route> routelist= new ObservableCollection<ValleBex.Model.Route>(results);

            // One awaited call per route, in sequence. The list is assigned to ItemsSource only
            // after every status has arrived, so a failure part way leaves the previously shown
            // list in place.
            foreach (var item in routelist)
            {
                item.LaveringsStatus = await PluklisteHelper.GetLaveringsStatus(item.ActualRouteID);
            }

            this.RouteListView.ItemsSource = routelist;
        }
        catch (Exception ec) when (ec is not NoNetworkException)
        {
            await DisplayAlert("Fejl", ec.Message, "OK");
        }
    }
    private async void OnItemTapped(object sender, ItemTappedEventArgs e)
    {
        var tappedRoute = (ValleBex.Model.Route)e.Item;
        // The details page gets its own instance, so changes made there do not alter the list
        // item. StartTime and EndTime are not copied.
        var clonedRoute = new ValleBex.Model.Route
        {
            RouteRef = tappedRoute.RouteRef,
            DeliveryDate = tappedRoute.DeliveryDate,
            NumberOfStops = tappedRoute.NumberOfStops,
            ActualRouteID = tappedRoute.ActualRouteID,
            LaveringsStatus = tappedRoute.LaveringsStatus
        };

        RouteDetailsPage routeDetailsPage = new RouteDetailsPage(clonedRoute);
        NavigationPage.SetBackButtonTitle(routeDetailsPage, "");
        await Navigation.PushAsync(routeDetailsPage, true);
    }
    private async void btnQuickScan_Clicked(object sender, EventArgs e)
    {
        // Only a total lack of access is blocked. Limited or local-only connectivity still
        // proceeds to the scan page.
        if (Connectivity.NetworkAccess == NetworkAccess.None)
        {
            await DisplayAlert("Ingen netværk", "Der er ingen forbindelse til internettet", "OK");
            return;
        }

        QuickScanPage quickScanPage = new QuickScanPage();
        await Navigation.PushAsync(quickScanPage);
    }
    private async void btnHistory_Clicked(object sender, EventArgs e)
    {
        if (Connectivity.NetworkAccess == NetworkAccess.None)
        {
            await DisplayAlert("Ingen netværk", "Der er ingen forbindelse til internettet", "OK");
            return;
        }

        RouteHistoryOverviewPage routeHistoryOverviewPage = new RouteHistoryOverviewPage();
        await Navigation.PushAsync(routeHistoryOverviewPage);
    }

    private void RouteListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {

    }
}
