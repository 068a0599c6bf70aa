// Stand-in of Xam.Plugins.Settings (not served here): the settings interface, for the types that the app keeps.
namespace Plugin.Settings.Abstractions;

public interface ISettings
{
	string GetValueOrDefault(string key, string defaultValue);
	bool GetValueOrDefault(string key, bool defaultValue);
	int GetValueOrDefault(string key, int defaultValue);
	bool AddOrUpdateValue(string key, string value);
	bool AddOrUpdateValue(string key, bool value);
	bool AddOrUpdateValue(string key, int value);
}
