/*
 * Keeps app state in static properties over three stores: Plugin.Settings for most values, MAUI
 * Preferences for IsChauffeur and LicenseID, and MAUI SecureStorage for Password and
 * BasicAuthHeader. Each getter reads its store on every access, and a missing key yields the
 * default written in that getter.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ValleBex.Data;

public static class Settings
{
    static ISettings AppSettings => CrossSettings.Current;

    public static string GeneralSettings
    {
        get => AppSettings.GetValueOrDefault("settings_key", string.Empty);
        set => AppSettings.AddOrUpdateValue("settings_key", value);
    }

    public static bool LoggedIn
    {
        get => AppSettings.GetValueOrDefault("logged_in_key", false);
        set => AppSettings.AddOrUpdateValue("logged_in_key", value);
    }

    public static bool UseExternalScanner
    {
        // Defaults to true, so the external scanner is used until this is set to false.
        get => AppSettings.GetValueOrDefault("use_external_scanner", true);
        set => AppSettings.AddOrUpdateValue("use_external_scanner", value);
    }

    public static bool FirstTimeLogIn
    {
        get => AppSettings.GetValueOrDefault("first_time_log_in_key", false);
        set => AppSettings.AddOrUpdateValue("first_time_log_in_key", value);
    }
    public static string Username
    {
        get => AppSettings.GetValueOrDefault("username_key", string.Empty);
        set => AppSettings.AddOrUpdateValue("username_key", value);
    }
    public static string Password
    {
        // Blocks the caller until the asynchronous secure-storage read finishes, and turns a
        // missing entry into an empty string instead of null. UserHelper.SignIn stores the hashed
        // password here.
        get => Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("password_key").GetAwaiter().GetResult() ?? string.Empty;
        set => Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("password_key", value).GetAwaiter().GetResult();
    }
    public static int UserID
    {
        get => AppSettings.GetValueOrDefault("userid_key", 0);
        set => AppSettings.AddOrUpdateValue("userid_key", value);
    }
    public static bool IsChauffeur
    {
        get => Microsoft.Maui.Storage.Preferences.Get("isChauffeur", false);
        set => Microsoft.Maui.Storage.Preferences.Set("isChauffeur", value);
    }
    public static string BasicAuthHeader
    {
        // Holds the complete "Basic ..." value, ready to go into an Authorization header
        // unchanged.
        get => Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("basicAuthHeader").GetAwaiter().GetResult() ?? String.Empty;
        set => Microsoft.Maui.Storage.SecureStorage.Default.SetAsync("basicAuthHeader", value).GetAwaiter().GetResult();
    }
    public static int LicenseID
    {
        // Defaults to 1, not 0, when no license has been stored.
        get => Microsoft.Maui.Storage.Preferences.Get("licenseID", 1);
        set => Microsoft.Maui.Storage.Preferences.Set("licenseID", value);
    }
}
