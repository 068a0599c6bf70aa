// Stand-in of MAUI Essentials' Microsoft.Maui.Devices.Sensors (not served for plain .NET): Geolocation gives the text
// device's position (after the location permission, as MAUI checks it), or null when the device has none, as MAUI does;
// Geocoding has no geocoder: no locations.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.TextDevice;

namespace Microsoft.Maui.Devices.Sensors;

public class Location
{
	public Location(double latitude, double longitude)
	{
		Latitude = latitude;
		Longitude = longitude;
	}

	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public double? Altitude { get; set; }
}

public class Placemark
{
	public string CountryName { get; set; }
	public string AdminArea { get; set; }
	public string Thoroughfare { get; set; }
	public string Locality { get; set; }
	public string PostalCode { get; set; }
}

public interface IGeolocation
{
	Task<Location> GetLastKnownLocationAsync();
	Task<Location> GetLocationAsync();
}

public static class Geolocation
{
	public static IGeolocation Default { get; } = new PhoneGeolocation();

	public static Task<Location> GetLastKnownLocationAsync() => Default.GetLastKnownLocationAsync();

	public static Task<Location> GetLocationAsync() => Default.GetLocationAsync();

	sealed class PhoneGeolocation : IGeolocation
	{
		/// <summary>
		/// Gives the current position, where MAUI gives a cached one, which may be older than the
		/// current position or null.
		/// </summary>
		public Task<Location> GetLastKnownLocationAsync() => GetLocationAsync();

		public async Task<Location> GetLocationAsync()
		{
			await Permissions.EnsureGrantedAsync<Permissions.LocationWhenInUse>();
			return Phone.HasLocation ? new Location(Phone.Latitude, Phone.Longitude) : null;
		}
	}
}

public static class Geocoding
{
	public static Task<IEnumerable<Location>> GetLocationsAsync(string address) => Task.FromResult(Enumerable.Empty<Location>());
}
