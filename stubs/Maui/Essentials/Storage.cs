// Stand-in of MAUI Essentials' Microsoft.Maui.Storage (not served for plain .NET): Preferences and SecureStorage kept
// in JSON files in the phone's data folder (so a login survives a restart), the cache folder there, the app's package
// files (copied beside the app) and the FileResult that MediaPicker gives.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Maui.TextDevice;

namespace Microsoft.Maui.Storage;

/// <summary>Values by key in one JSON file in the phone's data folder, read and written on each call.</summary>
internal sealed class JsonStore
{
	readonly string fileName;

	public JsonStore(string fileName) { this.fileName = fileName; }

	string FilePath => Path.Combine(Phone.DataDirectory, fileName);

	JsonObject Load() => File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)) as JsonObject ?? new() : new();

	void Save(JsonObject values)
	{
		Directory.CreateDirectory(Phone.DataDirectory);
		File.WriteAllText(FilePath, values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
	}

	public T Get<T>(string key, T defaultValue)
	{
		lock (this)
			return Load()[key] is JsonNode node ? node.GetValue<T>() : defaultValue;
	}

	public void Set<T>(string key, T value)
	{
		lock (this)
		{
			var values = Load();
			if (value == null)
				values.Remove(key);
			else
				values[key] = JsonValue.Create(value);
			Save(values);
		}
	}

	public bool Remove(string key)
	{
		lock (this)
		{
			var values = Load();
			if (!values.Remove(key))
				return false;
			Save(values);
			return true;
		}
	}

	public void Clear()
	{
		lock (this)
			Save(new JsonObject());
	}
}

public static class Preferences
{
	static readonly JsonStore store = new("preferences.json");

	public static string Get(string key, string defaultValue) => store.Get(key, defaultValue);
	public static bool Get(string key, bool defaultValue) => store.Get(key, defaultValue);
	public static int Get(string key, int defaultValue) => store.Get(key, defaultValue);

	public static void Set(string key, string value) => store.Set(key, value);
	public static void Set(string key, bool value) => store.Set(key, value);
	public static void Set(string key, int value) => store.Set(key, value);
}

public interface ISecureStorage
{
	Task<string> GetAsync(string key);
	Task SetAsync(string key, string value);
}

public static class SecureStorage
{
	static readonly JsonStore store = new("securestorage.json");

	public static ISecureStorage Default { get; } = new PhoneSecureStorage();

	public static bool Remove(string key) => store.Remove(key);

	public static void RemoveAll() => store.Clear();

	sealed class PhoneSecureStorage : ISecureStorage
	{
		public Task<string> GetAsync(string key) => Task.FromResult(store.Get<string>(key, null));

		public Task SetAsync(string key, string value)
		{
			ArgumentNullException.ThrowIfNull(value);
			store.Set(key, value);
			return Task.CompletedTask;
		}
	}
}

public static class FileSystem
{
	/// <summary>The "cache" folder in the phone's data folder.</summary>
	public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Phone.DataDirectory, "cache")).FullName;

	/// <summary>Opens a file of the app package (MauiAsset/Raw), copied beside the app.</summary>
	public static Task<Stream> OpenAppPackageFileAsync(string filename)
		=> Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>A file on the phone (a picture that MediaPicker took or picked).</summary>
public class FileResult
{
	public FileResult(string fullPath)
	{
		FullPath = fullPath;
		FileName = Path.GetFileName(fullPath);
	}

	public string FullPath { get; }

	public string FileName { get; }

	public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
}
