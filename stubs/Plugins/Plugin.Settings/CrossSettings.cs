// Stand-in of Xam.Plugins.Settings (not served here): the settings are kept with MAUI's Preferences.
using Microsoft.Maui.Storage;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings;

public static class CrossSettings
{
	public static ISettings Current { get; } = new PreferencesSettings();

	sealed class PreferencesSettings : ISettings
	{
		public string GetValueOrDefault(string key, string defaultValue) => Preferences.Get(key, defaultValue);
		public bool GetValueOrDefault(string key, bool defaultValue) => Preferences.Get(key, defaultValue);
		public int GetValueOrDefault(string key, int defaultValue) => Preferences.Get(key, defaultValue);

		public bool AddOrUpdateValue(string key, string value)
		{
			Preferences.Set(key, value);
			return true;
		}

		public bool AddOrUpdateValue(string key, bool value)
		{
			Preferences.Set(key, value);
			return true;
		}

		public bool AddOrUpdateValue(string key, int value)
		{
			Preferences.Set(key, value);
			return true;
		}
	}
}
