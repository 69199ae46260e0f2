// Stand-in for the maker's panel entrance animation: the listed elements of a panel fade and slide in
// one after another.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace Common.UI.Animations
{
	public class PanelStoryAnimator
	{
		private readonly FrameworkElement owner;
		private readonly List<Storyboard> storyboards = new List<Storyboard>();

		public PanelStoryAnimator(FrameworkElement owner)
		{
			this.owner = owner;
			ElementsToAnimate = new List<FrameworkElement>();
		}

		public List<FrameworkElement> ElementsToAnimate { get; private set; }

		/// <summary>Prepares each element to slide in from the right (or left) 100 ms after the previous one.</summary>
		public void AnimateAppear(bool fromRight = false)
		{
			storyboards.Clear();
			for (int i = 0; i < ElementsToAnimate.Count; i++)
			{
				var element = ElementsToAnimate[i];
				element.Opacity = 0;
				Helpers.RenderTransformExtender.FindOrAddRenderTransform(element).X = fromRight ? 30 : -30;
				var storyboard = element.CreateAnimationList(owner)
					.EasingRenderTranslationSlideTo(300, 0, null, new Easing.CubicEase(), null, FillBehavior.HoldEnd)
					.LinearFadeIn(300)
					.ToStoryboard();
				storyboard.BeginTime = System.TimeSpan.FromMilliseconds(100 * i);
				storyboards.Add(storyboard);
			}
		}

		public void Begin()
		{
			foreach (var storyboard in storyboards)
				storyboard.Begin(owner, true);
		}
	}
}
