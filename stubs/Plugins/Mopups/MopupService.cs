// Stand-in of Mopups (not served here): the popup stack is the phone's (Phone.Popups, the top one last); a pushed popup
// appears and a popped one disappears, as Mopups calls them; the page below is left alone.
using Microsoft.Maui.TextDevice;
using Mopups.Interfaces;
using Mopups.Pages;

namespace Mopups.Services;

public static class MopupService
{
	public static IPopupNavigation Instance { get; } = new PopupNavigation();

	sealed class PopupNavigation : IPopupNavigation
	{
		public Task PushAsync(PopupPage page, bool animate = true)
		{
			ArgumentNullException.ThrowIfNull(page);
			Phone.Popups.Add(page);
			page.SendAppearing();
			return Task.CompletedTask;
		}

		public Task PopAsync(bool animate = true)
		{
			if (Phone.Popups.Count == 0)
				throw new InvalidOperationException("No Page in PopupStack");
			var page = Phone.Popups[^1];
			Phone.Popups.RemoveAt(Phone.Popups.Count - 1);
			page.SendDisappearing();
			return Task.CompletedTask;
		}
	}
}
