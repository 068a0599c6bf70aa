/*
 * Holds the title and message text shown when there is no network.
 */
namespace ValleBex.Helper;

public static class SettingsHelper
{
    public static string NoNetworkTitle = "Ingen netværksforbindelse";
    public static string NoNetworkDescription = "Der er ingen forbindelse til internettet";
}
