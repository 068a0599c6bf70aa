// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Hosting, the app's start (MauiProgram.CreateMauiApp).
// The text device takes the Application from the built app with CreateApplication.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting;

public sealed class MauiAppBuilder
{
	Type applicationType;

	internal MauiAppBuilder() { }

	public IServiceCollection Services { get; } = new ServiceCollection();

	public MauiAppBuilder UseMauiApp<TApp>() where TApp : Application
	{
		applicationType = typeof(TApp);
		Services.AddSingleton<TApp>();
		return this;
	}

	public MauiApp Build()
		=> new(Services.BuildServiceProvider(), applicationType ?? throw new InvalidOperationException("UseMauiApp<TApp>() was not called."));
}

public sealed class MauiApp
{
	readonly Type applicationType;

	internal MauiApp(IServiceProvider services, Type applicationType)
	{
		Services = services;
		this.applicationType = applicationType;
	}

	public IServiceProvider Services { get; }

	/// <summary>
	/// Takes no useDefaults flag, unlike MAUI's CreateBuilder, and registers no default services.
	/// </summary>
	public static MauiAppBuilder CreateBuilder() => new();

	/// <summary>The app's Application (TApp of UseMauiApp), made from the services once.</summary>
	internal Application CreateApplication() => (Application)Services.GetRequiredService(applicationType);
}
