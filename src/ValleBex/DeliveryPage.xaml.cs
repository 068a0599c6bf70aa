/*
 * Shows one route stop's delivery details and lets the driver navigate to it, call or text the
 * customer, read office messages and go on to complete the delivery. The constructor creates a new
 * shared App.CurrentDeliveryDataPackage for the stop, and nearly every other handler reads and
 * writes the stop through that shared package rather than through the page's own field.
 * OnAppearing refreshes the approval icons and instruction colours, then DisplayDeliveryInfo fills
 * the labels, comment button and SMS button. DisplayDeliveryInfo runs again after a successful SMS
 * so the button reflects the new sent state. Closing is reported to the owner through
 * DeliveryPageClosed, carrying the stop.
 */
using ValleBex.Helper;
using ValleBex.Model;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices.Sensors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValleBex
{
    public partial class DeliveryPage : ContentPage
    {
        public event EventHandler<DeliveryPageEventArgs> DeliveryPageClosed;

        CancellationTokenSource animationCancellationTokenSource;
        /// <summary>
        /// Filled by DisplayDeliveryInfo, so it stays null until the page has appeared at least
        /// once, and PhoneCall_Tapped dials whatever it holds.
        /// </summary>
        private string _phoneNumber;
        /// <summary>
        /// Same stop that is wrapped in the shared package. It is used here only for fetching
        /// comments.
        /// </summary>
        RouteStop _routeStop;

        protected virtual void OnDeliveryPageClosed(DeliveryPageEventArgs e)
        {
            DeliveryPageClosed?.Invoke(this, e);
        }

        public DeliveryPage(RouteStop routeStop)
        {
            On<iOS>().SetUseSafeArea(true);
            // Must run before the next lines, because the named controls such as xOpenGmapsBtn do
            // not exist until the XAML is loaded.
            InitializeComponent();
            _routeStop = routeStop;
            App.CurrentDeliveryDataPackage = new DeliveryDataPackage(routeStop);
            // Replaces whatever barcode list the new package started with by the colli list
            // RouteHelper derives from the stop.
            App.CurrentDeliveryDataPackage.ScannedBarcodes = RouteHelper.GetColli(App.CurrentDeliveryDataPackage.RouteStop);
            BindingContext = App.CurrentDeliveryDataPackage.RouteStop;
            xOpenGmapsBtn.Clicked += XOpenGmapsBtn_Clicked;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            IsBusy = false;

            imgNotApproved.IsVisible = App.CurrentDeliveryDataPackage.RouteStop.IsOpen;
            imgApproved.IsVisible = App.CurrentDeliveryDataPackage.RouteStop.IsClosed;

            //Sættes til 4=placerings info IKKE afstemte ordre skal se den her
            if (App.CurrentDeliveryDataPackage.RouteStop.ShowPlacement)
            {
                App.CurrentDeliveryDataPackage.RouteStop.InstrukstypeID = 4;
                App.CurrentDeliveryDataPackage.RouteStop.Instruks = string.Empty;
            }

            if (App.CurrentDeliveryDataPackage.RouteStop.InstrukstypeID > 0)
            {
                SetInstruksColor(App.CurrentDeliveryDataPackage.RouteStop.InstrukstypeID);
            }

            DisplayDeliveryInfo();
        }

        /// <summary>
        /// Chooses a navigation app from a remembered preference stored under the key "MapApp" and
        /// from the apps the device reports it can open. With no preference and both apps present,
        /// the driver is asked. With no preference and only one app, the switch hits default and
        /// the platform Map.OpenAsync is used.
        /// </summary>
        private async void XOpenGmapsBtn_Clicked(object sender, EventArgs e)
        {
            var placemark = new Placemark
            {
                CountryName = "Denmark",
                AdminArea = null,
                Thoroughfare = App.CurrentDeliveryDataPackage.RouteStop.RoadName + " " + App.CurrentDeliveryDataPackage.RouteStop.HouseNumber,
                Locality = App.CurrentDeliveryDataPackage.RouteStop.DestCity,
                PostalCode = App.CurrentDeliveryDataPackage.RouteStop.DestZip
            };

            var options = new MapLaunchOptions
            {
                Name = App.CurrentDeliveryDataPackage.RouteStop.DestName,
            };

            var map = await SecureStorage.Default.GetAsync("MapApp");

            List<string> buttonsArray = new List<string>();

            bool hasGoogleMaps = await Launcher.CanOpenAsync("comgooglemaps://");
            bool hasAppleMaps = await Launcher.CanOpenAsync("http://maps.apple.com/");

            if (hasGoogleMaps)
            {
                buttonsArray.Add("Google");
            }

            if (hasAppleMaps)
            {
                buttonsArray.Add("Apple");
            }

            // Only asks when there is a real choice. A single available app or none leaves map
            // empty, and the code falls through to the generic map launcher.
            if (String.IsNullOrEmpty(map) && buttonsArray.Count > 1)
            {
                map = await DisplayActionNavigationChoices(buttonsArray);
                if (map == null)
                    return;
            }

            switch (map)
            {
                case "Google":
                    if (hasGoogleMaps)
                    {
                        await Launcher.OpenAsync($"comgooglemaps://?daddr={placemark.Thoroughfare},{placemark.PostalCode} {placemark.Locality}");
                        return;
                    }
                    else
                    {
                        SecureStorage.Remove("MapApp");
                        if (buttonsArray.Count > 1)
                        {
                            await DisplayActionNavigationChoices(buttonsArray);
                            return;
                        }
                    }
                    break;
                case "Apple":
                    if (hasAppleMaps)
                    {
                        await Launcher.OpenAsync($"http://maps.apple.com/?q={placemark.Thoroughfare},{placemark.PostalCode} {placemark.Locality}");
                        return;
                    }
                    else
                    {
                        SecureStorage.Remove("MapApp");
                        if (buttonsArray.Count > 1)
                        {
                            await DisplayActionNavigationChoices(buttonsArray);
                            return;
                        }
                    }
                    break;
                default:
                    break;
            }


            try
            {
                await Map.OpenAsync(placemark, options);
            }
            catch (Exception ex)
            {
                await DisplayAlert(" ", "Kan ikke åbne kortet.", "Ok");
            }
        }

        /// <summary>
        /// Returns null both when the sheet is cancelled and when it is dismissed, because neither
        /// result is in the list. Only an actual app name is persisted and returned.
        /// </summary>
        private async Task<string> DisplayActionNavigationChoices(List<string> buttonsArray)
        {
            string action = await DisplayActionSheet("Vælg din foretrukne navigations app", "Annullér", "Annullér", buttonsArray.ToArray());
            if (!buttonsArray.Contains(action))
                return null;
            await SecureStorage.Default.SetAsync("MapApp", action);
            return action;
        }

        private async void xComments_Clicked(object sender, EventArgs e)
        {
            CommentsPage page = new CommentsPage(App.CurrentDeliveryDataPackage.RouteStop);
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Raises the event field directly instead of going through OnDeliveryPageClosed. A handler
        /// must therefore be subscribed before the back tap, or the call fails on a null delegate.
        /// </summary>
        private void OnBackTapped(object sender, EventArgs e)
        {
            DeliveryPageEventArgs eventArgs = new DeliveryPageEventArgs(App.CurrentDeliveryDataPackage.RouteStop);
            DeliveryPageClosed(this, eventArgs);
        }

        /// <summary>
        /// Types 1, 2 and 3 map to green, yellow and red with normal weight. Any other value,
        /// including the placement type 4, gives orange with a bold label. Example: id 2 sets
        /// DeliverTextLbl yellow, and if the stop has no DeliveryText and ShowInstrukser is false,
        /// the sender-instruction stack is painted yellow too.
        /// </summary>
        private void SetInstruksColor(int instruksId)
        {
            // Worked out before the switch. The switch changes only label styles, so the order
            // does not affect the result.
            var setBackgroundColor = string.IsNullOrEmpty(App.CurrentDeliveryDataPackage.RouteStop.DeliveryText) && App.CurrentDeliveryDataPackage.RouteStop.ShowInstrukser == false;
            switch (instruksId)
            {
                case 1:
                    lblAfsenderInstruks.TextColor = Colors.Black;
                    lblAfsenderInstruks.FontAttributes = FontAttributes.None;
                    DeliverTextLbl.BackgroundColor = Colors.LightGreen;
                    break;
                case 2:
                    lblAfsenderInstruks.TextColor = Colors.Black;
                    lblAfsenderInstruks.FontAttributes = FontAttributes.None;
                    DeliverTextLbl.BackgroundColor = Colors.Yellow;
                    break;
                case 3:
                    lblAfsenderInstruks.TextColor = Colors.Black;
                    lblAfsenderInstruks.FontAttributes = FontAttributes.None;
                    DeliverTextLbl.BackgroundColor = Colors.Red;
                    break;
                default:
                    lblAfsenderInstruks.TextColor = Colors.Black;
                    lblAfsenderInstruks.FontAttributes = FontAttributes.Bold;
                    DeliverTextLbl.BackgroundColor = Colors.Orange;
                    break;
            }

            if (setBackgroundColor)
                stackAfsenderInstruks.BackgroundColor = DeliverTextLbl.BackgroundColor;
        }

        /// <summary>
        /// Forward-geocodes the address and returns the first match. When there is no match, or
        /// geocoding throws, it returns null; the exception is only written to the console.
        /// </summary>
        private async Task<Location> GetPosition(string address)
        {
            try
            {
                // Forward geocoding: address ➜ location
                IEnumerable<Location> locations = await Geocoding.GetLocationsAsync(address);

                Location location = locations?.FirstOrDefault();

                if (location != null)
                {
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                    return location;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Not found position: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Being async void, it can still be updating the comment button after OnAppearing has
        /// returned. It is re-run after an SMS is sent so the SMS button state follows
        /// AdviseringSendt.
        /// </summary>
        private async void DisplayDeliveryInfo()
        {
            xCustomerOrderRefLbl.Text = "Ordrenr: " + App.CurrentDeliveryDataPackage.RouteStop.CustomerOrderRef;
            xDestName.Text = App.CurrentDeliveryDataPackage.RouteStop.DestName;
            xDestAddress.Text = App.CurrentDeliveryDataPackage.RouteStop.DestAdr;
            xDestAddress2.IsVisible = App.CurrentDeliveryDataPackage.RouteStop.ShowAdr2;
            xDestAddress2.Text = App.CurrentDeliveryDataPackage.RouteStop.DestAdr2;
            xDestZipCity.Text = App.CurrentDeliveryDataPackage.RouteStop.DestZip + " " + App.CurrentDeliveryDataPackage.RouteStop.DestCity;
            _phoneNumber = App.CurrentDeliveryDataPackage.RouteStop.DestTelephoneToShow;

            if (App.CurrentDeliveryDataPackage.RouteStop.NewDriverComment == true)
            {
                xComments.Text = "Ny besked fra kontoret";
                xComments.BackgroundColor = Colors.Green;
                // The animation repeats until it is aborted by name in OnDisappearing.
                await AnimateCommentButton();
            }
            else
            {
                try
                {
                    var comments = await RouteHelper.GetComments(_routeStop);
                    xComments.Text = $"Beskeder fra kontoret " + $"({comments.Count()})";
                }
                catch (NoNetworkException)
                {
                }
                xComments.BackgroundColor = Color.FromHex("#00536A");
            }

            // DateTime.MinValue marks a stop with no notice sent yet. Sending needs that and
            // non-empty SMS text. Once SMS_Tapped sets AdviseringSendt to the current time, the
            // button shows "SMS sendt" and is disabled.
            if (App.CurrentDeliveryDataPackage.RouteStop.AdviseringSendt == DateTime.MinValue && !string.IsNullOrEmpty(App.CurrentDeliveryDataPackage.RouteStop.SMSTekst))
            {
                smsButton.IsEnabled = true;
                smsButton.Text = "Send SMS";
            }
            else
            {
                smsButton.IsEnabled = false;
                smsButton.Text = "SMS sendt";
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Cancel the animation when the page is disappearing
            xComments.AbortAnimation("CommentButtonAnimation");
        }
        /// <summary>
        /// Commit starts the animation and returns at once, since the method has no await. Each 800
        /// ms cycle scales the button from 1 down to 0.8 over the first half and back to 1 over the
        /// second, at 16 ms frame steps. The repeat callback always returns true, and the finished
        /// callback restores a scale of 1 when the animation is aborted.
        /// </summary>
        private async Task AnimateCommentButton()
        {
            var animation = new Animation();

            // Pulsating effect: Scale up and down
            animation.Add(0, 0.5, new Animation(v => xComments.Scale = v, 1, 0.8));
            animation.Add(0.5, 1, new Animation(v => xComments.Scale = v, 0.8, 1));

            // Repeat the animation indefinitely
            animation.Commit(xComments, "CommentButtonAnimation", 16, 800, Easing.SinInOut, (v, c) => xComments.Scale = 1, () => true);
        }
        private async void PhoneCall_Tapped(object sender, EventArgs e)
        {
            var telUri = new Uri("tel:" + _phoneNumber);
            // PrePayment values 3 and 4 mark a store delivery. For those, calling the customer
            // also records the notice time.
            var isStore = App.CurrentDeliveryDataPackage.RouteStop.PrePayment == 3 || App.CurrentDeliveryDataPackage.RouteStop.PrePayment == 4;

            if (await Launcher.CanOpenAsync(telUri))
            {
                // The notice time is updated only when the dialer can actually be opened, and
                // before it is launched.
                if (isStore)
                {
                    SMSHelper.UpdateAdviseringTime(App.CurrentDeliveryDataPackage.RouteStop.DeliveryID);
                }

                await Launcher.OpenAsync(telUri);
            }
            else
            {
                await DisplayAlert(" ", "Kan ikke åbne telefonen.", "Ok");
            }
        }

        public async void SMS_Tapped(object sender, EventArgs e)
        {
            // Asks for confirmation first. Cancelling leaves everything unchanged.
            var isStore = App.CurrentDeliveryDataPackage.RouteStop.PrePayment == 3 || App.CurrentDeliveryDataPackage.RouteStop.PrePayment == 4;

            var confirmResult = await DisplayAlert("Send SMS?", "Send SMS til kunden?", "OK", "Annullér");

            if (!confirmResult)
                return;

            try
            {
                var smsModel = new SMSModel()
                {
                    FirstName = App.CurrentDeliveryDataPackage.RouteStop.FirstName,
                    Afsender = App.CurrentDeliveryDataPackage.RouteStop.Afsender,
                    DeliveryID = App.CurrentDeliveryDataPackage.RouteStop.DeliveryID,
                    SMSTekst = App.CurrentDeliveryDataPackage.RouteStop.SMSTekst,
                    DestTelephone_Mob = App.CurrentDeliveryDataPackage.RouteStop.DestTelephone_Mob
                };

                // Only a true result from UpdateSMS marks the stop as notified locally. A false
                // result changes nothing and shows no message; only an exception leads to the
                // failure alert.
                if (SMSHelper.UpdateSMS(smsModel))
                {
                    App.CurrentDeliveryDataPackage.RouteStop.AdviseringSendt = DateTime.Now;
                    DisplayDeliveryInfo();
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                await DisplayAlert("SMS kunne ikke sendes", "SMS'en kunne ikke sendes.", "OK");
            }
        }

        private async void btnCompleteDelivery_Clicked(object sender, EventArgs e)
        {
            // No stop is passed to the completion page, and this handler does not change the
            // shared delivery package the constructor set up.
            var pickUpOrder = new DeliveryCompletionPage();
            await Navigation.PushAsync(pickUpOrder);
        }
        private async void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            // Swiping leaves through the navigation stack without raising DeliveryPageClosed,
            // unlike OnBackTapped.
            await Navigation.PopAsync();
        }
    }
}
