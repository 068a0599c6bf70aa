// Stand-in of MAUI Essentials' Microsoft.Maui.Devices (not served for plain .NET): Vibration prints.
using Microsoft.Maui.TextDevice;

namespace Microsoft.Maui.Devices;

public interface IVibration
{
	void Vibrate();
}

public static class Vibration
{
	public static IVibration Default { get; } = new PhoneVibration();

	public static void Vibrate() => Default.Vibrate();

	sealed class PhoneVibration : IVibration
	{
		public void Vibrate() => Phone.Print("* vibrate");
	}
}
