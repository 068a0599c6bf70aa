using CommunityToolkit.Maui;
using Mopups.Hosting;
using ZXing.Net.Maui.Controls;

namespace ValleBex;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.ConfigureMopups()
			.UseMauiCommunityToolkit()
			.UseBarcodeReader()
#if ANDROID
			.ConfigureMauiHandlers(handlers =>
			{
				handlers.AddCompatibilityRenderer(typeof(Custom.NoKeyboardEntry), typeof(Platforms.Android.NoKeyboardEntryRenderer));
			})
			.ConfigureEffects(effects =>
			{
				effects.Add<Effects.ChangeFocusEffect, Platforms.Android.ChangeFocusEffect>();
			})
#endif
			;

		return builder.Build();
	}
}
