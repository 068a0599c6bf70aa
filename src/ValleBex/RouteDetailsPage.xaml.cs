/*
 * Shows the stops of one delivery route and gates work on them behind the picklist. The
 * constructor stores the route in App.Route and RouteHelper.CurrentRoute, and the rest of the page
 * reads it from there. OnAppearing checks connectivity, sets the picklist button, then loads the
 * stop list and the pause text in that order. Tapping a stop opens a DeliveryPage only once the
 * route's LaveringsStatus is AFSLUT; otherwise the picklist page is pushed instead. When a
 * delivery page closes, its returned stop updates the matching row's status.
 */
using ValleBex.Helper;
using ValleBex.Model;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;


namespace ValleBex;

public partial class RouteDetailsPage : ContentPage
{
    public bool LoadEventsAndRoutes { get; set; }

    const string DELIVERED = "leveret";
    const string PLANNED = "ruteplanlagt";
    const string PUT_NO_RECEIPT = "sat u/kvittering";
    const string ARRIVAL_TERMINAL = "ankomst terminal";
    
    public RouteDetailsPage(Route route)
    {
        InitializeComponent();

        NavigationPage.SetBackButtonTitle(this, "");
        this.BindingContext = this;
        // Both static holders must point at this route: button text and the tap check read
        // App.Route, while loading stops and opening the pause page read RouteHelper.CurrentRoute.
        App.Route = route;
        RouteHelper.CurrentRoute = route;
        lblRouteName.Text = route.RouteRef;
        lblRouteName.IsVisible = false;
        Title = route.RouteRef;
        // Subscribing on Loaded and unsubscribing on Unloaded keeps the static Connectivity event
        // from referencing this page, and from updating its button, while the page is off screen.
        Loaded += (sender, e) => Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        Unloaded += (sender, e) => Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        LoadEventsAndRoutes = true;

        Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
    }


    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        // Only NetworkAccess.Internet counts as online, so constrained, local or unknown access
        // also disables the picklist button.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            App.HasInternet = true;
        }
        else
        {
            App.HasInternet = false;
        }

        
        if (App.HasInternet)
        {
            OpenPluklisteButton.Text = App.Route.LaveringsStatus == (int)RouteStatus.AFSLUT ? "Plukliste (afsluttet)" : "Pluklliste";
            OpenPluklisteButton.IsEnabled = true;
        }
        else
        {
            OpenPluklisteButton.IsEnabled = false;
            OpenPluklisteButton.Text = "Plukliste ikke tilgængelig uden internet adgang";
        }
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var network = Connectivity.NetworkAccess;
        if (network == NetworkAccess.Internet)
        {
            App.HasInternet = true;
        }
        else
        {
            App.HasInternet = false;
        }


        if (App.HasInternet)
        {
            OpenPluklisteButton.Text = App.Route.LaveringsStatus == (int)RouteStatus.AFSLUT ? "Plukliste (afsluttet)" : "Pluklliste";
            OpenPluklisteButton.IsEnabled = true;
        }
        else
        {
            OpenPluklisteButton.IsEnabled = false;
            OpenPluklisteButton.Text = "Plukliste ikke tilgængelig uden internet adgang";
        }

        // Only NetworkAccess.None marks the header. Other non-Internet states disable the picklist
        // button but leave the header as it is.
        if (network == NetworkAccess.None)
        {
            headerControl.SetNoConnection();
        }

        // Order matters: GetPause indexes CurrentRouteStopList[0], so the stop list has to be
        // bound first.
        await BindRouteData();
        await GetPause();
    }

    async Task BindRouteData()
    {
        // When offline, nothing is fetched and the list from an earlier load is shown again. If no
        // list was ever loaded, ItemsSource stays unchanged.
        if (Connectivity.NetworkAccess != NetworkAccess.None)
        {
            await DeliveryStatusHelper.LoadDeliveryStatuses();
            await RouteHelper.FetchAllUsersRouteStops();
            RouteHelper.BindCurrentRouteStopList(RouteHelper.CurrentRoute);
        }

        if (RouteHelper.CurrentRouteStopList != null)
        {
            RouteListView.ItemsSource = RouteHelper.CurrentRouteStopList;
        }        
    }

    async void OnLogout(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void RouteListView_Refreshing(object sender, EventArgs e)
    {
        // Pull-to-refresh reloads the stops the same way OnAppearing does, but does not refresh
        // the pause button.
        await BindRouteData();
    }


    async void OnItemTapped(object sender, EventArgs e)
    {
        try
        {
            if (App.Route.LaveringsStatus != (int)RouteStatus.AFSLUT)
            {
                await DisplayAlert("Plukliste ikke afsluttet", "Afslut pluklisten inden du går videre.", "Ok");
                // This picklist page gets no PicklistClosed handler, so the button text catches up
                // only on the next OnAppearing.
                await Navigation.PushAsync(new PicklistPage(App.Route));
                return;
            }
            // The tapped Border's BindingContext is the row's RouteStop.
            RouteHelper.CurrentRouteStop = (RouteStop)((Border)sender).BindingContext;
            var deliveryPage = new DeliveryPage(RouteHelper.PrepareRouteStop(RouteHelper.CurrentRouteStop));
            deliveryPage.DeliveryPageClosed += DeliveryPage_DeliveryPageClosed;
            await Navigation.PushAsync(deliveryPage);
        }
        catch (NoNetworkException)
        {
            await DisplayAlert(SettingsHelper.NoNetworkTitle, SettingsHelper.NoNetworkDescription, "OK");
        }
    }

    private async void DeliveryPage_DeliveryPageClosed(object sender, DeliveryPageEventArgs e)
    {
        // The delivery page is popped before the list is touched, so the update lands on this page
        // once it is visible again.
        await Navigation.PopAsync();

        if(e.RouteStop != null)
        {
            RouteHelper.CurrentRouteStop = e.RouteStop;
            // The list is copied, edited and wrapped in a new ObservableCollection, so the
            // ListView gets a fresh ItemsSource. Only the first stop with a matching DeliveryID
            // changes. For example, with stops 5 and 7 and a returned stop 7 with status 3, only
            // stop 7 gets status 3.
            var listCopy = RouteHelper.CurrentRouteStopList.ToList();
            
            foreach (RouteStop item in listCopy)
            {
                if (item.DeliveryID == RouteHelper.CurrentRouteStop.DeliveryID)
                {
                    item.DeliveryStatusID = RouteHelper.CurrentRouteStop.DeliveryStatusID;
                    break;
                }                
            }

            RouteHelper.CurrentRouteStopList = new ObservableCollection<RouteStop>(listCopy);
            RouteListView.ItemsSource = RouteHelper.CurrentRouteStopList;
        }
    }
    async Task GetPause()
    {
        if (Connectivity.NetworkAccess == NetworkAccess.None)
        {
            await DisplayAlert(SettingsHelper.NoNetworkTitle, SettingsHelper.NoNetworkDescription, "OK");
            return;
        }
        try
        {
            // The pause is looked up by the first stop's ActualRouteId. A null or empty list
            // throws here, and the bare catch below leaves the button text unchanged.
            var p = await RouteHelper.GetPause(RouteHelper.CurrentRouteStopList[0].ActualRouteId);
            // Zero ticks is default(DateTime), which is read as no pause recorded.
            if (p.PauseStart.Ticks > 0)
            {
                string pauseText = "Pause fra {0} til {1}";
                // Gives, for example, "Pause fra 12:00 til 12:30", with times in the current
                // culture's short time format.
                pauseText = string.Format(pauseText, p.PauseStart.ToShortTimeString(), p.PauseSlut.ToShortTimeString());
                btnOpenPausePage.Text = pauseText;
            }
            else
            {
                btnOpenPausePage.Text = "Angiv pause";
            }

        }
        catch (NoNetworkException)
        {
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
            return;
        }
        catch
        {

        }
    }

    async void btnOpenPause_Clicked(object sender, EventArgs e)
    {
        if (Connectivity.NetworkAccess == NetworkAccess.None)
        {
            await DisplayAlert(SettingsHelper.NoNetworkTitle, SettingsHelper.NoNetworkDescription, "OK");
            return;
        }

        try
        {
            // An empty or missing stop list throws while building the page, which is reported by
            // the alert below.
            PausePage pausePage = new PausePage(RouteHelper.CurrentRouteStopList[0].ActualRouteId, RouteHelper.CurrentRoute.DeliveryDate);
            await Navigation.PushAsync(pausePage);
        }
        catch
        {
            await DisplayAlert("Fejl", "Pausen kunne ikke åbnes.", "OK");
        }
    }

    private async void OpenPluklisteButton_Clicked(object sender, EventArgs e)
    {
        PicklistPage picklistPage = new PicklistPage(RouteHelper.CurrentRoute);
        // The handler marks the button as finished when the picklist closes, without reloading the
        // route.
        picklistPage.PicklistClosed += PicklistPage_PicklistClosed;
        await Navigation.PushAsync(picklistPage);
    }

    private void PicklistPage_PicklistClosed(object sender, EventArgs e)
    {
        OpenPluklisteButton.Text = "Plukliste (afsluttet)";
    }

    private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
    {
        // The swipe leaves the page the same way OnLogout does.
        await Navigation.PopAsync();
    }


}
