// Stand-in of Mopups (not served here): the popup page and its animation, which nothing draws here.
using Microsoft.Maui.Controls;
using Mopups.Interfaces.Animations;

namespace Mopups.Pages;

/// <summary>A page shown over the current page by MopupService; the text device shows the top one after the page.</summary>
public class PopupPage : ContentPage
{
	public IPopupAnimation Animation { get => Get<IPopupAnimation>(); set => Set(value); }
}
