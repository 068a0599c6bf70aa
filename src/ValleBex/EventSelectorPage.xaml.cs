/*
 * Lets the user pick a delivery status for the current route stop from the statuses flagged
 * ShowInApp. The constructor reads the shared App.CurrentDeliveryDataPackage to bind the stop and
 * pre-mark the status already chosen there. Tapping a status writes it back to that package,
 * resets IsSelected across every status and raises EventSelected.
 */
using ValleBex.Helper;
using ValleBex.Model;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using System.Collections.ObjectModel;

namespace ValleBex;

public partial class EventSelectorPage : ContentPage
{
    public event EventHandler<EventSelectedEventargs> EventSelected;

    // The method where you want to raise the event
    protected virtual void OnEventSelected(EventSelectedEventargs e)
    {
        EventSelected?.Invoke(this, e);
    }

    public EventSelectorPage()
    {
        InitializeComponent();

        this.On<iOS>().SetUseSafeArea(true);

        BindingContext = App.CurrentDeliveryDataPackage.RouteStop;
        var list = new ObservableCollection<DeliveryStatusModel>
                                    (DeliveryStatusHelper.AllDeliveryStatuses.Where(evt => evt.ShowInApp == true));
        eventList.ItemsSource = list;

        //Set current One Selected, if its set yet
        if (App.CurrentDeliveryDataPackage.SelectedEvent != null)
        {
            foreach (var evt in list)
            {
                // Matches by ID rather than by reference; when no event has been chosen yet, the
                // flags stay as the shared status objects already hold them.
                if (evt.ID == App.CurrentDeliveryDataPackage.SelectedEvent.ID)
                    evt.IsSelected = true;
                else
                    evt.IsSelected = false;
            }
        }

        Title = "Handling";
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        xCustomerOrderRefLbl.Text = "Ordrenr: " + App.CurrentDeliveryDataPackage.RouteStop.CustomerOrderRef;
    }

    private async void btnGoBack_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void eventList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        var selectedEvent = e.SelectedItem as DeliveryStatusModel;
        if (selectedEvent != null)
        {
            // Clearing the selection lets the same row be tapped again; this raises ItemSelected
            // once more with a null item, which the null check above ignores.
            eventList.SelectedItem = null;

            // Loops over all statuses, not the filtered list, so hidden ones are unflagged too;
            // the shown rows are the same objects, so they update as well.
            foreach (var evt in DeliveryStatusHelper.AllDeliveryStatuses)
            {
                if (evt.ID == selectedEvent.ID)
                {
                    evt.IsSelected = true;
                    //Set global Selected
                    App.CurrentDeliveryDataPackage.SelectedEvent = evt;

                    OnEventSelected(new EventSelectedEventargs(selectedEvent));
                }
                else
                    evt.IsSelected = false;
            }
        }
    }
}
