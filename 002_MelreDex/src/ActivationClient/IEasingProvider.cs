/*
 * Contract that maps a double value to one of the EasingKind members.
 */
namespace ActivationClient
{
	public interface IEasingProvider
	{
		EasingKind CreateEasing(double value);
	}
}
