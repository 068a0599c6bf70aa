// Stand-in of Xam.Plugin.Media (not served here): its abstractions that the app names.
namespace Plugin.Media.Abstractions;

public interface IMedia
{
	bool IsTakePhotoSupported { get; }
}

public class MediaPermissionException : Exception
{
}
