/*
 * Gathers the payment API settings, the GPS permission messages and the app colors taken from the
 * application resources.
 */
using Microsoft.Maui.Graphics;
namespace ValleBex.Helpers;

public static class Constants
{
    public const string QuickPayUrl = "https://api.quickpay.net/";
    public const string APIUserKey = "YOUR_QUICKPAY_API_USER_KEY";
    public const string AcceptVersion = "v10";
    public const string GPSpermissionText = "Eltator har tilladelse til at bruge GPS placering";
    public const string GPSNopermissionText = "Eltator har ikke tilladelse til at bruge GPS placering";

    /// <summary>
    /// These colors are read from Application.Current.Resources when the class is first
    /// initialized. The resources must be loaded by then, and later changes to them are not picked
    /// up.
    /// </summary>
    public static Color EltatorGrayColor = (Color)Application.Current.Resources["EltatorGreyColor"];
    public static Color EltatorOrangeColor = (Color)Application.Current.Resources["EltatorOrangeColor"];
    public static Color EltatorDarkBlueColor = (Color)Application.Current.Resources["EltatorDarkBlueColor"];
    public static Color EltatorGreenColor = (Color)Application.Current.Resources["EltatorGreenColor"];
}
