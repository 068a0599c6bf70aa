/*
 * Configures the app's light theme and root navigation stack, and holds static state shared across
 * pages: brand colors, login and connectivity flags, the current delivery package, the active
 * route and lists of failed packages. FailedPackages is created in the constructor, but
 * FailedPackagesBadaApi is not initialised here and stays null until assigned.
 */
using System;
using System.Collections.Generic;
using ValleBex.Model;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace ValleBex;

public partial class App : Application
{
    /// <summary>
    /// Expression-bodied, so each read parses the hex string and builds a new Color.
    /// </summary>
    public static Color MainDarkColor => Color.FromHex("00536A");

    public static Color ActionColor => Color.FromHex("07BCE4");

    public static Color GreenColor => Color.FromHex("bce407");

    public static Color RedColor => Color.FromHex("e43007");

    public static Color BlueColor => Color.FromHex("7d79e6");

    public static Color YellowColor => Color.FromHex("e6cf1e");

    public static bool GoToLoginPage { get; set; }

    public static DeliveryDataPackage CurrentDeliveryDataPackage { get; set; }

    public static List<DeliveryDataPackage> FailedPackages { get; set; }

    public static List<DeliveryPakkeStatus> FailedPackagesBadaApi { get; set; }

    public static bool HasInternet { get; set; }

    public static Route Route { get; set; }

    public App()
    {
        // Forcing the light theme ignores the device's dark-mode setting.
        UserAppTheme = AppTheme.Light;
        InitializeComponent();
        FailedPackages = new List<DeliveryDataPackage>();
        MainPage = new NavigationPage(new MainPage())
        {
            BarBackground = Colors.White,
            BarTextColor = MainDarkColor
        };
        NavigationPage.SetBackButtonTitle(this, "");
    }

    protected override async void OnStart()
    {
        base.OnStart();
    }

    private void OnLogout(object sender, EventArgs e)
    {
        // Only subscribers registered for "LogOut" with App as the sender type receive this
        // message.
        MessagingCenter.Send(this, "LogOut");
    }
}
