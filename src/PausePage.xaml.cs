/*
 * Lets the user set a break for one route, by its start time and its length in five-minute steps.
 * On appearing it loads any stored break into the time picker and slider. Changes to either
 * control update a label showing the length and end time. Saving checks that something changed and
 * that the break starts at least 45 minutes from now, asks for confirmation, stores it through
 * RouteHelper and sets a reminder ten minutes before it begins.
 */
namespace ValleBex;

using ValleBex.Helper;
using ValleBex.Model;
using ValleBex.Helpers;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

public partial class PausePage : ContentPage
{
    public int RouteId { get; set; }
    public DateTime RouteDate { get; set; }
    public TimeSpan OriginalTimeSpan { get; set; }
    public double OriginalPauseLength { get; set; }

    public bool ShowSaveButton { get; set; }

    public PausePage(int routeId, DateTime routeDate)
    {
        InitializeComponent();
        RouteId = routeId;
        RouteDate = routeDate;
        ShowSaveButton = false;
        this.BindingContext = this;

        On<iOS>().SetUseSafeArea(true);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        ((Label)GetTemplateChild("lblUserName")).Text = Preferences.Get("username", "(ukendt)");
        Image imgConnectionStatus = (Image)GetTemplateChild("imgConnectionStatus");
        // Subscribing on Loaded and unsubscribing on Unloaded keeps the connection icon updated
        // only while the page is shown. The icon shows "not_connected" only when the broadcast
        // string equals NetworkAccess.None.
        Loaded += (s, e) => MessagingCenter.Subscribe<MainPage, string>(this, "ConnectionStatusChanged", (sender, networkAccess) =>
            imgConnectionStatus.Source = networkAccess == NetworkAccess.None.ToString() ? "not_connected" : "connected");
        Unloaded += (s, e) => MessagingCenter.Unsubscribe<MainPage, string>(this, "ConnectionStatusChanged");
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadPause();

        // The handlers are attached only after LoadPause, so filling the controls from stored data
        // does not run CalculatePauseLength.
        slLength.ValueChanged += SlLength_ValueChanged;
        tpPauseStart.PropertyChanged += TpPauseStart_PropertyChanged;

    }

    private void SlLength_ValueChanged(object? sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    {
        CalculatePauseLength();
    }

    private void TpPauseStart_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        CalculatePauseLength();
    }

    /// <summary>
    /// Only leaves the page; nothing is cleared here.
    /// </summary>
    private async void OnLogout(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async Task LoadPause()
    {
        try
        {
            PauseModel pause = await RouteHelper.GetPause(RouteId);

            // Zero ticks is an unset DateTime, meaning no break is stored. The default is a start
            // 45 minutes from now and a slider value of 6, which is 30 minutes.
            if(pause.PauseStart.Ticks == 0)
            {
                // Defaultværdi
                tpPauseStart.Time = DateTime.Now.AddMinutes(45).TimeOfDay;
                slLength.Value = 6;
            }
            else
            {
                tpPauseStart.Time = new TimeSpan(pause.PauseStart.Hour, pause.PauseStart.Minute, 0);
                TimeSpan timeSpan = pause.PauseSlut - pause.PauseStart;
                // The slider counts five-minute steps, so a 10:00 to 10:30 break gives 30 / 5 = 6.
                slLength.Value = timeSpan.TotalMinutes / 5;
            }

            // These values are kept so btnSave_Clicked can refuse a save when nothing was changed.
            OriginalTimeSpan = tpPauseStart.Time;
            OriginalPauseLength = slLength.Value;


        }
        catch (NoNetworkException)
        {
            await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
        }
    }


    private void CalculatePauseLength()
    {
        // The slider value is rounded to a whole step and multiplied by 5. For example, 6.4
        // becomes 6, which is 30 minutes. Math.Round rounds midpoints to even, so 2.5 becomes 2.
        int pauseLength = Convert.ToInt16(Math.Round(slLength.Value / 1)) * 5;
        TimeSpan timeSpan = new TimeSpan(0, pauseLength, 0);
        TimeSpan pauseStart = tpPauseStart.Time.Add(timeSpan);

        // TimeSpan.Hours drops whole days, so a break from 23:50 lasting 30 minutes shows its end
        // as 00:20.
        DateTime dateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, pauseStart.Hours, pauseStart.Minutes, 0);

        txtPauseLength.Text = $"{pauseLength} minutter til {dateTime.ToShortTimeString()}";
    }

    private async void btnSave_Clicked(object sender, EventArgs e)
    {
        if(OriginalTimeSpan == tpPauseStart.Time && OriginalPauseLength == slLength.Value)
        {
            await DisplayAlert("Fejl i indtastning", "Venligst angiv en gyldig periode", "OK");
            return;
        }

        await SavePause();
    }



    private async Task SavePause()
    {
        // The route's date is combined with the picked time, and seconds are dropped.
        DateTime pauseStart = new DateTime(RouteDate.Year, RouteDate.Month, RouteDate.Day, tpPauseStart.Time.Hours, tpPauseStart.Time.Minutes, 0);
        int minutes = Convert.ToInt16(Math.Round(slLength.Value / 1) ) * 5;
        DateTime pauseEnd = pauseStart.AddMinutes(minutes);

        TimeSpan timeSpan = pauseStart - DateTime.Now;
        // With the time now 9:30, a 10:10 start is 40 minutes away and is rejected.
        if(timeSpan.TotalMinutes < 45)
        {
            await DisplayAlert("", "Du kan ikke oprette en pause mindre end 45 minutter fra at den skal afholdes.", "OK");
            return;
        }

        if(await DisplayAlert("Gem pausen?", "Ønsker du at gemme pausen?", "OK", "Annullér"))
        {
            try
            {
                // A false result leaves the page open and sets no reminder.
                if (!await RouteHelper.SavePause(RouteId, pauseStart, pauseEnd))
                {
                    await DisplayAlert("Fejl", "Pausen blev ikke gemt", "OK");
                    return;
                }

                string message = $"Du skal holde pause kl. {pauseStart.ToShortTimeString()} i {minutes} minutter";
                // A start at 10:10 gives a reminder at 10:00.
                ReminderHelper.SetReminder("Pause", message, RouteId, pauseStart.AddMinutes(-10));

                await DisplayAlert("Pause gemt!", "Pausen er gemt og du vil blive påmindet 10 minutter før", "OK");

                await Navigation.PopAsync();
            }
            catch (NoNetworkException)
            {
                await DisplayAlert("", "Ingen forbindelse til internettet", "OK");
            }
        }
    }

}
