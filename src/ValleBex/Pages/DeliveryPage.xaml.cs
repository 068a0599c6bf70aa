using ValleBex.Components;
using System.Net.Http.Json;
using System.Text.Json;
using TELVIDEX_Model.Models;
using TELVIDEX_Mobile.Models;
using ValleBex.Helpers;
using ValleBex.Services;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace ValleBex;

public partial class DeliveryPage : ContentPage
{
    public List<string> _imageUrls = new List<string>();

    private Location _currentLocation;
    private bool _isProcessingSignature;
    private Uri? temporaryDocumentFilePath;
    // events
    public event EventHandler ConfirmClicked = default!;

    public DeliveryPage(int id)
    {
        try
        {
            InitializeComponent();
            System.Diagnostics.Debug.WriteLine($"DeliveryPage constructor called with ID: {id}");

            if (Settings.CurrentUser == null)
            {
                System.Diagnostics.Debug.WriteLine("ERROR: Settings.CurrentUser is null in DeliveryPage constructor");
                DisplayAlert("Error", "You must be logged in to view delivery details", "OK");
                return;
            }

            if (Settings.CurrentUser.OfflineMode)
            {
                RemoveButton.IsVisible = false;
            }

            SetData(id);

            try
            {
                StrongReferenceMessenger.Default.Register<DeliveryReceiptCompletedMessage>(this,
                    (recipient, message) => { OnReceiptFormCompleted(message.WasCancelled); });
            }
            catch (InvalidOperationException ex)
            {
                if (ex.Message.Contains("already subscribed"))
                {
                    StrongReferenceMessenger.Default.Unregister<DeliveryReceiptCompletedMessage>(this);
                    StrongReferenceMessenger.Default.Register<DeliveryReceiptCompletedMessage>(this,
                        (recipient, message) => { OnReceiptFormCompleted(message.WasCancelled); });
                }
            }

            _imageUrls = new List<string>();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"ERROR in DeliveryPage constructor: {ex.Message}");
            System.Diagnostics.Debug.WriteLine($"Stack trace: {ex.StackTrace}");
            DisplayAlert("Error", $"Failed to initialize page: {ex.Message}", "OK");
        }
    }

    public async void SetData(int id)
    {
        var orderDetail = new List<StatusDetailModel>();
        _imageUrls.Clear();

        try
        {
            orderDetail = await App.client.GetFromJsonAsync<List<StatusDetailModel>>(Constant.Api + "Order/OrderInformation/" + id) ?? new List<StatusDetailModel>();

            if (orderDetail.Any())
            {
                var order = orderDetail.FirstOrDefault();

                if (order == null)
                {
                    System.Diagnostics.Debug.WriteLine("ERROR: Order details response was empty");
                    await DisplayAlert("Error", "Order details could not be loaded", "OK");
                    return;
                }

                OrderId.Text = "Ordre nr. " + id;
                stateBoklebod.Text = "Leveringsbevis nr " + order.Bok_bev;
                xCustomerOrderRefLbl.Text = order.CustomerOrderRef;

                if (string.IsNullOrEmpty(order.CustomerOrderRef))
                {
                    xCustomerOrderRefLbl.IsVisible = false;
                }
                else
                {
                    xCustomerOrderRefLbl.IsVisible = true;
                    xCustomerOrderRefLbl.Text = order.CustomerOrderRef;
                }

                xDestName.Text = order.DestName;
                xDestAddress.Text = order.DestAdr;
                if (order.DestAdr2 == "" || order.DestAdr2 == null)
                {
                    xDestAddress2.IsVisible = false;
                }
                else
                {
                    xDestAddress2.Text = order.DestAdr2;
                }

                xDestZipCity.Text = order.DestZip + " " + order.DestCity;
                PeriodLbl.Text = order.Period;
                RemarkLbl.Text = order.DestRemark ?? "";
                DeliverTextLbl.Text = order.DeliveryText ?? "";
                DeliverTextLbl.IsVisible = !string.IsNullOrEmpty(order.DeliveryText);

                if (!string.IsNullOrWhiteSpace(order.PackageReturnInstruction))
                {
                    stackAfsenderInstruks.IsVisible = true;
                    lblAfsenderInstruks.Text = order.PackageReturnInstruction;
                }
                else
                {
                    stackAfsenderInstruks.IsVisible = false;
                }

                if (!string.IsNullOrEmpty(order.LeveringsDato))
                {
                    if (DateTime.TryParse(order.LeveringsDato, out DateTime leveringsDato))
                    {
                        xDelDate.Text = leveringsDato.ToString("dd/MM/yyyy");
                    }
                }

                TotalCollyLbl.Text = (order.TotalColly ?? 0) + "";
                TotalVolumeLbl.Text = order.TotalVolumeDanish ?? 0M + " m³";
                TotalWeightLbl.Text = order.TotalWeightDanish ?? 0M + " kg";
                xOrdrestring.Text = order.Ordrestring;
                VolumeWarning.IsVisible = order.VolumeExceeds;
                WeightWarning.IsVisible = order.WeightExceeds;
                TemperatureWarning.IsVisible = false;

                foreach (var imageLink in order.ImageLinks)
                {
                    _imageUrls.Add(imageLink);
                }

                if (order.InstructionTexts != null)
                {
                    xInstructionsLbl.ItemsSource = order.InstructionTexts;
                    xInstructionsLbl.IsVisible = order.InstructionTexts.Length > 0;
                    xInstructionsStkLyt.IsVisible = order.InstructionTexts.Length > 0;
                }

                if (order.CollyArticles != null && order.CollyArticles.Any())
                {
                    LocalDB db = new LocalDB();
                    var packageIndexFields = await db.GetPackageIndexFields();

                    foreach (var article in order.CollyArticles)
                    {
                        foreach (var field in packageIndexFields)
                        {
                            if (article.FieldNumber == field.FieldNumber)
                            {
                                article.FieldName = field.FieldDesc ?? article.FieldName;
                            }
                        }
                    }

                    pakker_indhold.ItemsSource = order.CollyArticles;
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("ERROR: Order details response was empty");
                await DisplayAlert("Error", "Order details could not be loaded", "OK");
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"ERROR in SetData: {ex.Message}");
            System.Diagnostics.Debug.WriteLine($"Stack trace: {ex.StackTrace}");
            await DisplayAlert("Error", $"Failed to load order data: {ex.Message}", "OK");
        }
    }

    async void PhoneCall_Tapped(object sender, EventArgs e)
    {
        string RemoveEmptySpacesTelephone(string telephone)
        {
            return telephone.Replace(" ", "");
        }

        if (!string.IsNullOrWhiteSpace(this.telephone.Text) && this.telephone.Text != "Info ikke tilgængelig")
        {
            if (this.telephone.Text.EndsWith("(privat)"))
            {
                string newTelephone = this.telephone.Text.Replace("(privat)", "");
                await Call(RemoveEmptySpacesTelephone(newTelephone));
            }
            else
            {
                await Call(RemoveEmptySpacesTelephone(this.telephone.Text));
            }

            return;
        }

        if (!string.IsNullOrWhiteSpace(telephone2.Text) && telephone2.Text != "Info ikke tilgængelig")
        {
            if (telephone2.Text.EndsWith("(privat)"))
            {
                string newTelephone2 = telephone2.Text.Replace("(privat)", "");
                await Call(RemoveEmptySpacesTelephone(newTelephone2));
            }
            else
            {
                await Call(RemoveEmptySpacesTelephone(telephone2.Text));
            }

            return;
        }

        if (!string.IsNullOrWhiteSpace(mobilephone.Text) && mobilephone.Text != "Info ikke tilgængelig")
        {
            if (mobilephone.Text.EndsWith("(privat)"))
            {
                string newMobilephone = mobilephone.Text.Replace("(privat)", "");
                await Call(RemoveEmptySpacesTelephone(newMobilephone));
            }
            else
            {
                await Call(RemoveEmptySpacesTelephone(mobilephone.Text));
            }

            return;
        }

        await Shell.Current.DisplayAlert("", "Info ikke tilgængelig", "OK");
    }

    private async void SMS_Tapped(object? sender, EventArgs e)
    {
        string RemoveEmptySpacesTelephone(string telephone)
        {
            return telephone.Replace(" ", "");
        }
        if (!string.IsNullOrWhiteSpace(this.mobilephone.Text) && this.mobilephone.Text != "Info ikke tilgængelig")
        {
            if (this.mobilephone.Text.EndsWith("(privat)"))
            {
                string newMobilephone = this.mobilephone.Text.Replace("(privat)", "");
                SendSMS(RemoveEmptySpacesTelephone(newMobilephone));
            }
            else
            {
                SendSMS(RemoveEmptySpacesTelephone(this.mobilephone.Text));
            }

            return;
        }

        if (!string.IsNullOrWhiteSpace(telephone.Text) && telephone.Text != "Info ikke tilgængelig")
        {
            if (telephone.Text.EndsWith("(privat)"))
            {
                string newTelephone = telephone.Text.Replace("(privat)", "");
                SendSMS(RemoveEmptySpacesTelephone(newTelephone));
            }
            else
            {
                SendSMS(RemoveEmptySpacesTelephone(telephone.Text));
            }

            return;
        }

        if (!string.IsNullOrWhiteSpace(telephone2.Text) && telephone2.Text != "Info ikke tilgængelig")
        {
            if (telephone2.Text.EndsWith("(privat)"))
            {
                string newTelephone2 = telephone2.Text.Replace("(privat)", "");
                SendSMS(RemoveEmptySpacesTelephone(newTelephone2));
            }
            else
            {
                SendSMS(RemoveEmptySpacesTelephone(telephone2.Text));
            }

            return;
        }

        await Shell.Current.DisplayAlert("", "Info ikke tilgængelig", "OK");
    }

    async void OnBackTapped(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//MainPage");
    }

    private async void Transfer_Clicked(object sender, EventArgs e)
    {
        string action = await DisplayActionSheet("Vælg type:", "Annuller", null, "Restgods", "Lastbil skiftes", "Det samme");

        if (action == null || action == "ESC" || action == "Annuller")
        {
            return;
        }

        int reason = 0;
        switch (action)
        {
            case "Restgods":
                reason = 1;
                break;
            case "Lastbil skiftes":
                reason = 2;
                break;
            case "Det samme":
                reason = 3;
                break;
        }

        try
        {
            var httpService = IPlatformApplication.Current.Services.GetService<IHttpService>();
            var viewModel = this.BindingContext as DeliveryModel;

            if (httpService == null || viewModel == null || (viewModel.CurrentTaskNameCode == null))
            {
                await DisplayAlert("Fejl", "Kunne ikke oprette forbindelse til systemet", "OK");
                return;
            }

            bool success = await httpService.PostData(viewModel, "AdvancedOrder", reason);

            await StrongReferenceMessenger.Default.Send(new RefreshOrderFormMessage());
            await Shell.Current.GoToAsync("//MainPage");
        }
        catch (Exception exc)
        {
            await DisplayAlert("Fejl", $"Der opstod en fejl: {exc.Message}", "OK");
        }
    }

    private async void DeliverHere_Clicked(object sender, EventArgs e)
    {
        string action = await DisplayActionSheet("Vælg type:", "Annuller", null, "Delvist leveret", "Skal flyttes til næste dag", "Ikke leveret");

        if (action == null || action == "ESC" || action == "Annuller")
        {
            return;
        }

        int reason = 0;
        switch (action)
        {
            case "Delvist leveret":
                reason = 4;
                break;
            case "Skal flyttes til næste dag":
                reason = 5;
                break;
            case "Ikke leveret":
                reason = 6;
                break;
        }

        try
        {
            var httpService = IPlatformApplication.Current.Services.GetService<IHttpService>();
            var viewModel = this.BindingContext as DeliveryModel;

            if (httpService == null || viewModel == null || (viewModel.CurrentTaskNameCode == null))
            {
                await DisplayAlert("Fejl", "Kunne ikke oprette forbindelse til systemet", "OK");
                return;
            }

            bool success = await httpService.PostData(viewModel, "AdvancedOrder", reason);

            await StrongReferenceMessenger.Default.Send(new RefreshOrderFormMessage());
            await Shell.Current.GoToAsync("//MainPage");
        }
        catch (Exception exc)
        {
            await DisplayAlert("Fejl", $"Der opstod en fejl: {exc.Message}", "OK");
        }
    }

    private async void SwipeGestureRecognizer_Swiped(object? sender, SwipedEventArgs e)
    {
        if (e.Direction.ToString() == "Right")
        {
            await Shell.Current.GoToAsync("..");
        }
    }

    private async void xComments_Clicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync($"MessagesPage?id={this.Id}");
    }

    private async void btnCompleteDelivery_Clicked(object? sender, EventArgs e)
    {
        await CompleteDelivery();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try
        {
            StrongReferenceMessenger.Default.Unregister<DeliveryReceiptCompletedMessage>(this);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error unregistering message handler: {ex.Message}");
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            StrongReferenceMessenger.Default.Unregister<DeliveryReceiptCompletedMessage>(this);
        }
        catch (InvalidOperationException)
        {
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error unregistering message handler: {ex.Message}");
        }

        try
        {
            StrongReferenceMessenger.Default.Register<DeliveryReceiptCompletedMessage>(this,
                (r, message) => { OnReceiptFormCompleted(message.WasCancelled); });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error registering message handler: {ex.Message}");
        }
    }

    private void UpdateNavigationControlsVisibility()
    {
        try
        {
            var navList = App.MainViewModel.NavList;
            var fullCount = navList.Count;
            var currentFiltered = navList.Where(x => !x.IsWaitTask)
                .Where(x => x.ActualOrderId != App.CurrentTaskId).ToList();
            var filteredCount = currentFiltered.Count;

            System.Diagnostics.Debug.WriteLine(
                $"NAV DEBUG: Full NavList count: {fullCount}, Filtered count: {filteredCount}");

            foreach (var item in navList)
            {
                System.Diagnostics.Debug.WriteLine(
                    $"NAV DEBUG: Item ID: {item.ActualOrderId}, Wait Task: {item.IsWaitTask}");
            }

            System.Diagnostics.Debug.WriteLine($"NAV DEBUG: Current Task ID: {App.CurrentTaskId}");

            var showNavigation = filteredCount > 1 && navList.Any(x => !x.IsWaitTask);

            if (showNavigation)
            {
                navButtonsGrid.IsVisible = true;
                System.Diagnostics.Debug.WriteLine($"NAV DEBUG: Showing navigation controls");
                UpdateNavigationButtonsState();
            }
            else
            {
                navButtonsGrid.IsVisible = false;
                System.Diagnostics.Debug.WriteLine($"NAV DEBUG: Hiding navigation controls");
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"ERROR in UpdateNavigationControlsVisibility: {ex.Message}");
            System.Diagnostics.Debug.WriteLine($"Stack trace: {ex.StackTrace}");
            if (navButtonsGrid != null)
            {
                navButtonsGrid.IsVisible = false;
            }
        }
    }
}
