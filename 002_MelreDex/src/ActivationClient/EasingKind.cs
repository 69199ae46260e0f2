/*
 * Named easing curve kinds, numbered 0 to 4 starting from Linear.
 */
namespace ActivationClient
{
	public enum EasingKind
	{
		Linear = 0,
		EaseIn = 1,
		EaseOut = 2,
		EaseInOut = 3,
		Bounce = 4,
	}
}
