// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.
// The safe area is an iPhone matter: the value is only kept.
using FormsPage = Microsoft.Maui.Controls.Page;

namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

public static class Page
{
	public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);

	public static IPlatformElementConfiguration<iOS, FormsPage> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsPage> config, bool value)
	{
		config.Element.SetValue(UseSafeAreaProperty, value);
		return config;
	}
}
