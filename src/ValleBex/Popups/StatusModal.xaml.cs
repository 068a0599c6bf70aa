/*
 * Shows status text pushed by messages from the delivery completion page and the main page,
 * listening only while the page is visible.
 */
namespace ValleBex;

public partial class StatusModal : ContentPage
{
    public StatusModal()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Subscribe to status updates from DeliveryCompletionPage and MainPage
        MessagingCenter.Subscribe<DeliveryCompletionPage, string>(this, "UpdateStatus", (sender, arg) =>
        {
            lblStatus.Text = arg;
        });

        // Both subscriptions write to the same label, so the most recent message from either
        // sender is what shows.
        MessagingCenter.Subscribe<MainPage, string>(this, "SendQueue", (sender, arg) =>
        {
            lblStatus.Text = arg;
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Unsubscribe to prevent memory leaks
        MessagingCenter.Unsubscribe<DeliveryCompletionPage, string>(this, "UpdateStatus");
        // Keep these calls paired with the subscriptions in OnAppearing, so the page stops
        // updating once hidden.
        MessagingCenter.Unsubscribe<MainPage, string>(this, "SendQueue");
    }
}
