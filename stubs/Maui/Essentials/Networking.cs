// Stand-in of MAUI Essentials' Microsoft.Maui.Networking (not served for plain .NET): Connectivity reads the text
// device's network switch and raises ConnectivityChanged on the UI thread when its `network` command flips it.
using Microsoft.Maui.TextDevice;

namespace Microsoft.Maui.Networking;

public enum NetworkAccess
{
	Unknown = 0,
	None = 1,
	Local = 2,
	ConstrainedInternet = 3,
	Internet = 4
}

public class ConnectivityChangedEventArgs : EventArgs
{
	public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }
	public NetworkAccess NetworkAccess { get; }
}

public static class Connectivity
{
	static Connectivity()
	{
		Phone.Restarting += () => ConnectivityChanged = null;
		Phone.NetworkChanged += () =>
		{
			var args = new ConnectivityChangedEventArgs(NetworkAccess);
			Phone.Post(() => ConnectivityChanged?.Invoke(null, args));
		};
	}

	public static NetworkAccess NetworkAccess => Phone.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;

	public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}
