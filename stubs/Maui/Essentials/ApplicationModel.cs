// Stand-in of MAUI Essentials' Microsoft.Maui.ApplicationModel (not served for plain .NET): Permissions (granted unless
// the text device is told to deny), VersionTracking (the app assembly's version), and Launcher and Map, which print
// what the phone would open.
using System.Reflection;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.TextDevice;

namespace Microsoft.Maui.ApplicationModel;

public enum PermissionStatus
{
	Unknown = 0,
	Denied = 1,
	Disabled = 2,
	Granted = 3,
	Restricted = 4,
	Limited = 5
}

public class PermissionException : UnauthorizedAccessException
{
	public PermissionException(string message) : base(message) { }
}

public class FeatureNotSupportedException : NotSupportedException
{
}

public static class Permissions
{
	/// <summary>Granted unless the phone's user denies the permission by its class name (`deny LocationWhenInUse`).</summary>
	static PermissionStatus Status<TPermission>()
		=> Phone.DeniedPermissions.Contains(typeof(TPermission).Name) ? PermissionStatus.Denied : PermissionStatus.Granted;

	public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
		=> Task.FromResult(Status<TPermission>());

	public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
		=> Task.FromResult(Status<TPermission>());

	/// <summary>What MAUI's device APIs do first: throw PermissionException unless the permission is granted.</summary>
	internal static Task EnsureGrantedAsync<TPermission>() where TPermission : BasePermission, new()
	{
		var status = Status<TPermission>();
		return status == PermissionStatus.Granted ? Task.CompletedTask
			: Task.FromException(new PermissionException($"{typeof(TPermission).Name} permission was not granted: {status}"));
	}

	public abstract class BasePermission
	{
	}

	public class LocationWhenInUse : BasePermission
	{
	}

	public class Camera : BasePermission
	{
	}

	public class StorageWrite : BasePermission
	{
	}
}

public static class VersionTracking
{
	/// <summary>The version of the app assembly ("ValleBex"), as the phone's package would carry it.</summary>
	static Version AppVersion => (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "ValleBex")
		?? Assembly.GetEntryAssembly()).GetName().Version;

	public static string CurrentVersion => AppVersion.ToString(3);

	public static string CurrentBuild => AppVersion.Revision.ToString();
}

public static class Launcher
{
	/// <summary>The schemes that the phone has an app for: the dialler, messages and the browser.</summary>
	static readonly string[] schemes = { "tel", "sms", "http", "https" };

	public static Task<bool> CanOpenAsync(string uri) => CanOpenAsync(new Uri(uri));

	public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(schemes.Contains(uri.Scheme, StringComparer.OrdinalIgnoreCase));

	public static Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));

	public static Task<bool> OpenAsync(Uri uri)
	{
		Phone.Print($"* open {uri.OriginalString}");
		return Task.FromResult(true);
	}
}

public class MapLaunchOptions
{
	public string Name { get; set; }
}

public static class Map
{
	public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
	{
		Phone.Print($"* map {options?.Name}: {placemark.Thoroughfare}, {placemark.PostalCode} {placemark.Locality}, {placemark.CountryName}");
		return Task.CompletedTask;
	}
}
