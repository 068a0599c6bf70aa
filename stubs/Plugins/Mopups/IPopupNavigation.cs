// Stand-in of Mopups (not served here): the popup navigation that MopupService.Instance is.
using Mopups.Pages;

namespace Mopups.Interfaces;

public interface IPopupNavigation
{
	Task PushAsync(PopupPage page, bool animate = true);
	Task PopAsync(bool animate = true);
}
