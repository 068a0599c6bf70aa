/*
 * Shows past routes in a list and opens one in a details page when tapped. On each appearance and
 * on pull-to-refresh, RouteHelper.LoadHistoricRoutes fills RouteHelper.HistoricRoutes. Those
 * routes are then copied into a new routeList, which is set as the list's items. Network failures
 * and other exceptions are caught and shown as alerts.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using ValleBex.Helper;
using ValleBex.Model;
using Page = Microsoft.Maui.Controls.Page;

namespace ValleBex;

public partial class RouteHistoryOverviewPage : ContentPage
{
    public ObservableCollection<HistoricRoute> routeList;
    private const string DELIVERED = "leveret";
    private const string PLANNED = "ruteplanlagt";
    private const string PUT_NO_RECEIPT = "sat u/kvittering";
    private const string ARRIVAL_TERMINAL = "ankomst terminal";

    public RouteHistoryOverviewPage()
    {
        InitializeComponent();

        // The page is its own binding context, so XAML bindings resolve against its properties.
        BindingContext = this;

        Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>(), true);
        
    }

    protected override async void OnAppearing()
    {
        try
        {
            base.OnAppearing();
            IsBusy = false;

            // The command is replaced on every appearance. Because the refresh method catches its
            // own load errors, the spinner is switched off once it returns.
            RouteListView.RefreshCommand = new Command(async () =>
            {
                RouteListView.IsRefreshing = true;
                await RouteListView_Refreshing();
                RouteListView.IsRefreshing = false;
            });

            

            await RouteHelper.LoadHistoricRoutes();
            // The new collection is a snapshot of the loaded routes and changes only when a later
            // load rebuilds it.
            routeList = new ObservableCollection<HistoricRoute>(RouteHelper.HistoricRoutes);
            RouteListView.ItemsSource = routeList;


        }
        catch (NoNetworkException)
        {
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Fejl", ex.Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async void OnLogout(object sender, EventArgs e)
    {
        // Logging out only pops this page off the navigation stack.
        await Navigation.PopAsync();
    }

    private async Task RouteListView_Refreshing()
    {
        try
        {
            await RouteHelper.LoadHistoricRoutes();

            routeList = new ObservableCollection<HistoricRoute>(RouteHelper.HistoricRoutes);
            RouteListView.ItemsSource = routeList;
        }
        catch (NoNetworkException)
        {
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Fejl", ex.Message, "OK");
        }

        IsBusy = false;
    }

    private async void OnItemTapped(object sender, ItemTappedEventArgs e)
    {
        // Items come from routeList, so each tapped item is cast to HistoricRoute.
        var detailsPage = new HistoricRouteDetailsPage((HistoricRoute)e.Item);


        await Navigation.PushAsync(detailsPage);
    }

}
