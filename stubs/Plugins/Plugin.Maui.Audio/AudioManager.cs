// Stand-in of Plugin.Maui.Audio (not served here): the phone's speaker is a line on the text device.
using Microsoft.Maui.TextDevice;

namespace Plugin.Maui.Audio;

public interface IAudioPlayer : IDisposable
{
	void Play();
}

public interface IAudioManager
{
	IAudioPlayer CreatePlayer(Stream audioStream);
}

public class AudioManager : IAudioManager
{
	public static IAudioManager Current { get; } = new AudioManager();

	public IAudioPlayer CreatePlayer(Stream audioStream)
	{
		ArgumentNullException.ThrowIfNull(audioStream);
		return new AudioPlayer();
	}

	sealed class AudioPlayer : IAudioPlayer
	{
		public void Play() => Phone.Print("♪ sound");

		public void Dispose() { }
	}
}
