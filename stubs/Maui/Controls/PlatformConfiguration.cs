// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls.PlatformConfiguration, the platforms that
// page.On<T>() configures.
namespace Microsoft.Maui.Controls.PlatformConfiguration;

public sealed class iOS : IConfigPlatform
{
}
