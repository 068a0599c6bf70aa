// Stand-in of Mopups (not served here): its registration with the app builder (nothing to register here).
using Microsoft.Maui.Hosting;

namespace Mopups.Hosting;

public static class AppHostBuilderExtensions
{
	public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder) => builder;
}
