// Stand-in of Mopups (not served here): what PopupPage.Animation holds (nothing is drawn, so it has no members here).
namespace Mopups.Interfaces.Animations;

public interface IPopupAnimation
{
}
