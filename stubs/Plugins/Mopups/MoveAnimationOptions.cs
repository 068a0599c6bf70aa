// Stand-in of Mopups (not served here): where a popup moves in from or out to (values only).
namespace Mopups.Enums;

public enum MoveAnimationOptions
{
	Center,
	Left,
	Right,
	Top,
	Bottom
}
