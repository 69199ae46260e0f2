/*
 * Page transition states: Default (0) plus opening, open, closing and closed stages.
 */
namespace ActivationClient
{
	public enum PageTransitionState
	{
		Default = 0,
		Opening = 1,
		Open = 2,
		Closing = 3,
		Closed = 4,
	}
}
