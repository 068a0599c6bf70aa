// Stand-in of Mopups (not served here): the scale animation that the popups' XAML sets (values only: nothing is drawn).
using Microsoft.Maui;
using Mopups.Enums;
using Mopups.Interfaces.Animations;

namespace Mopups.Animations;

public class ScaleAnimation : IPopupAnimation
{
	public MoveAnimationOptions PositionIn { get; set; }
	public MoveAnimationOptions PositionOut { get; set; }
	public double ScaleIn { get; set; }
	public double ScaleOut { get; set; }
	public uint DurationIn { get; set; }
	public uint DurationOut { get; set; }
	public Easing EasingIn { get; set; }
	public Easing EasingOut { get; set; }
	public bool HasBackgroundAnimation { get; set; }
}
