// Stand-in of .NET MAUI (not served here): Microsoft.Maui.ApplicationModel.AppTheme (Application.UserAppTheme).
namespace Microsoft.Maui.ApplicationModel;

public enum AppTheme
{
	Unspecified,
	Light,
	Dark,
}
