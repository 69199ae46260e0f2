// Stand-in for the maker's Common.UI TimelineList: builds one Storyboard from animations of elements.
// Animations added to one list run together from its start; Wait and CombineSequantial append after its end.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.UI.Helpers;

namespace Common.UI.Animations
{
	public class TimelineList
	{
		private readonly List<Timeline> timelines = new List<Timeline>();
		private TimeSpan start;
		private TimeSpan end;

		public TimelineList()
		{
		}

		public TimelineList(FrameworkElement element, FrameworkElement containingObject)
		{
			Element = element;
			ContainingObject = containingObject;
		}

		public FrameworkElement Element { get; private set; }

		public FrameworkElement ContainingObject { get; set; }

		public int DesiredFrameRate { get; set; }

		public TimelineList Wait(int milliseconds, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			start = end = end + TimeSpan.FromMilliseconds(milliseconds);
			return this;
		}

		public TimelineList CombineSequantial(TimelineList next)
		{
			var offset = end;
			foreach (var timeline in next.timelines)
			{
				timeline.BeginTime = (timeline.BeginTime ?? TimeSpan.Zero) + offset;
				timelines.Add(timeline);
			}
			start = end = offset + next.end;
			if (ContainingObject == null)
				ContainingObject = next.ContainingObject;
			return this;
		}

		public TimelineList LinearFadeIn(AnimationDuration duration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			return Add(new DoubleAnimation(1d, new Duration(duration.Value)), UIElement.OpacityProperty, fillBehavior);
		}

		public TimelineList LinearFadeOut(AnimationDuration duration, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			return Add(new DoubleAnimation(0d, new Duration(duration.Value)), UIElement.OpacityProperty, fillBehavior);
		}

		public TimelineList LinearFadeTo(AnimationDuration duration, double opacity, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			return Add(new DoubleAnimation(opacity, new Duration(duration.Value)), UIElement.OpacityProperty, fillBehavior);
		}

		public TimelineList EasingFadeIn(AnimationDuration duration, System.Windows.Media.Animation.IEasingFunction easingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			return Add(new DoubleAnimation(1d, new Duration(duration.Value)) { EasingFunction = easingFunction }, UIElement.OpacityProperty, fillBehavior);
		}

		public TimelineList EasingFadeOut(AnimationDuration duration, System.Windows.Media.Animation.IEasingFunction easingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			return Add(new DoubleAnimation(0d, new Duration(duration.Value)) { EasingFunction = easingFunction }, UIElement.OpacityProperty, fillBehavior);
		}

		/// <summary>Slides the element's render translation to the given offsets; a null offset stays.</summary>
		public TimelineList EasingRenderTranslationSlideTo(AnimationDuration duration, double? horizontalDest = null, double? verticalDest = null,
			System.Windows.Media.Animation.IEasingFunction easingFunction = null, EventHandler completed = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			int index = Element.FindOrAddRenderTransformIndex<TranslateTransform>();
			if (horizontalDest.HasValue)
				AddTransform(new DoubleAnimation(horizontalDest.Value, new Duration(duration.Value)) { EasingFunction = easingFunction }, index, TranslateTransform.XProperty, fillBehavior, completed);
			if (verticalDest.HasValue)
				AddTransform(new DoubleAnimation(verticalDest.Value, new Duration(duration.Value)) { EasingFunction = easingFunction }, index, TranslateTransform.YProperty, fillBehavior, completed);
			return this;
		}

		public TimelineList EasingRenderTranslationSlideTo(AnimationDuration duration, double? horizontalDest, double? verticalDest,
			System.Windows.Media.Animation.IEasingFunction easingFunction, FillBehavior fillBehavior)
		{
			return EasingRenderTranslationSlideTo(duration, horizontalDest, verticalDest, easingFunction, null, fillBehavior);
		}

		public TimelineList EasingRenderScaleTo(AnimationDuration duration, double scaleX, double scaleY,
			System.Windows.Media.Animation.IEasingFunction easingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			int index = Element.FindOrAddRenderTransformIndex<ScaleTransform>();
			AddTransform(new DoubleAnimation(scaleX, new Duration(duration.Value)) { EasingFunction = easingFunction }, index, ScaleTransform.ScaleXProperty, fillBehavior, null);
			AddTransform(new DoubleAnimation(scaleY, new Duration(duration.Value)) { EasingFunction = easingFunction }, index, ScaleTransform.ScaleYProperty, fillBehavior, null);
			return this;
		}

		/// <summary>Moves the element's margin; a null side stays as it is.</summary>
		public TimelineList EasingMarginSlideTo(AnimationDuration duration, double? left, double? top, double? right, double? bottom,
			System.Windows.Media.Animation.IEasingFunction easingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			var from = Element.Margin;
			var to = new Thickness(left ?? from.Left, top ?? from.Top, right ?? from.Right, bottom ?? from.Bottom);
			return Add(new ThicknessAnimation(to, new Duration(duration.Value)) { EasingFunction = easingFunction }, FrameworkElement.MarginProperty, fillBehavior);
		}

		/// <summary>Resizes the element; a negative width or height stays as it is.</summary>
		public TimelineList EasingSizeSlideTo(AnimationDuration duration, double width, double height,
			System.Windows.Media.Animation.IEasingFunction easingFunction = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
		{
			if (width >= 0)
				Add(new DoubleAnimation(Element.ActualWidth, width, new Duration(duration.Value)) { EasingFunction = easingFunction }, FrameworkElement.WidthProperty, fillBehavior);
			if (height >= 0)
				Add(new DoubleAnimation(Element.ActualHeight, height, new Duration(duration.Value)) { EasingFunction = easingFunction }, FrameworkElement.HeightProperty, fillBehavior);
			return this;
		}

		public Storyboard ToStoryboard(FrameworkElement containingObject = null)
		{
			var storyboard = new Storyboard();
			if (DesiredFrameRate > 0)
				Timeline.SetDesiredFrameRate(storyboard, DesiredFrameRate);
			foreach (var timeline in timelines)
				storyboard.Children.Add(timeline);
			if (storyboard.Children.Count == 0)
				storyboard.Duration = new Duration(end);
			return storyboard;
		}

		public Storyboard Begin()
		{
			return Begin(null);
		}

		public Storyboard Begin(EventHandler completed)
		{
			var storyboard = ToStoryboard();
			if (completed != null)
				storyboard.Completed += completed;
			var owner = ContainingObject ?? Element;
			if (owner != null)
				storyboard.Begin(owner, true);
			else
				storyboard.Begin();
			return storyboard;
		}

		private TimelineList Add(AnimationTimeline animation, DependencyProperty property, FillBehavior fillBehavior)
		{
			animation.BeginTime = start;
			animation.FillBehavior = fillBehavior;
			Storyboard.SetTarget(animation, Element);
			Storyboard.SetTargetProperty(animation, new PropertyPath(property));
			timelines.Add(animation);
			var animationEnd = start + animation.Duration.TimeSpan;
			if (animationEnd > end)
				end = animationEnd;
			return this;
		}

		private void AddTransform(AnimationTimeline animation, int index, DependencyProperty property, FillBehavior fillBehavior, EventHandler completed)
		{
			Add(animation, property, fillBehavior);
			Storyboard.SetTargetProperty(animation, new PropertyPath("(0).(1)[" + index + "].(2)",
				UIElement.RenderTransformProperty, TransformGroup.ChildrenProperty, property));
			if (completed != null)
				animation.Completed += completed;
		}
	}
}
