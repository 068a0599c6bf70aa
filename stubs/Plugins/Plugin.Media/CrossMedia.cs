// Stand-in of Xam.Plugin.Media (not served here): the app asks it only whether the phone can take photos (it can: it
// has a camera; MediaPicker takes them).
using Plugin.Media.Abstractions;

namespace Plugin.Media;

public static class CrossMedia
{
	public static IMedia Current { get; } = new PhoneMedia();

	sealed class PhoneMedia : IMedia
	{
		public bool IsTakePhotoSupported => true;
	}
}
