/*
 * Contract for pages that animate in and out; appearing may start from the right.
 */
namespace ActivationClient
{
	public interface IPageAnimation
	{
		void AnimateAppear(bool fromRight = false);
		void AnimateDisppear();
	}
}
