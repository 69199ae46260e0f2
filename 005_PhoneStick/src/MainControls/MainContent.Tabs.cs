/*
 * Runs the animated switch between tab panels. The old panel fades out and slides away, then the
 * new one fades in from the opposite side. A cancelation object keeps transitions in sequence. A
 * change requested during a transition is queued. A thread-pool worker waits for the running
 * transition to finish, then replays only the most recently queued tab on the dispatcher. Every
 * completion path must call SetFinished, or queued changes stay blocked.
 */
using System;
using System.Collections.Generic;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using Common.UI.Controls;
using Common.UI.Helpers;
using Common.Core;
using MelreDex;

namespace PhoneStick.MainControls
{
	public sealed partial class MainContent
	{
		private Common.UI.Animations.Easing.IEasingFunction easeFunction;
		/// <summary>
		/// Slide distance for the render translation. Its sign flips in ChangeTab by tab order.
		/// </summary>
		int offset = -30;
		/// <summary>
		/// Holds tabs requested while a transition runs. Only the last entry is ever applied;
		/// earlier ones are dropped.
		/// </summary>
		List<TabsEnum> tabsToChange = new List<TabsEnum>();
		/// <summary>
		/// Replaced with a fresh instance for each transition that starts. IsFinished tells whether
		/// a new one may start.
		/// </summary>
		Common.Core.Synchronization.CancelationObject animationCancelationObj = new Common.Core.Synchronization.CancelationObject();

		private const int DURATION = 200;

		public TabsEnum CurrentTab { get; set; }

		public void ChangeTab(TabsEnum oldTab, TabsEnum newTab)
		{
			// Requesting cancelation first makes a running transition that is still fading out its
			// old panel snap the new panel into place instead of animating it in.
			this.animationCancelationObj.RequestCancelation();
			if (!this.animationCancelationObj.IsFinished)
			{
				tabsToChange.Add(newTab);
				// Each queued call starts its own waiter. A waiter that finds the list already
				// emptied does nothing.
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(
				delegate(object state)
				{
					this.animationCancelationObj.WaitForFinished();

					this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new Common.Core.Action(delegate
					{
						int count = tabsToChange.Count;
						if(count > 0)
						{
							var lastTab = tabsToChange[count - 1];
							tabsToChange.Clear();
							// Skips a replay that would land on the tab already targeted, e.g.
							// current B, queued A then B: the last entry is B, so nothing runs.
							if(this.CurrentTab != lastTab)
							{
								// Passes CurrentTab as the old tab so the slide starts from the
								// panel being shown.
								this.ChangeTab(this.CurrentTab, lastTab);
							}
						}
					}));

				}));

				return;
			}
			this.animationCancelationObj = new Common.Core.Synchronization.CancelationObject();

			// CurrentTab is set before the animation ends, so queued replays compare against the
			// target tab.
			this.CurrentTab = newTab;

			RenderSnapshotElement panelBaseOld = null;
			RenderSnapshotElement panelBaseNew = null;

			// Every tab value passed in must map to a panel here, since both panels are used below
			// without a check.
			switch(oldTab)
			{
				case TabsEnum.Null:
					panelBaseOld = this.nullPanelSnapshoter;
					break;

				case TabsEnum.Devices:
					panelBaseOld = this.devicesPanelSnapshoter;
					break;

				case TabsEnum.About:
					panelBaseOld = this.aboutPanelSnapshoter;
					break;

				case TabsEnum.Settings:
					panelBaseOld = this.settingsPanelSnapshoter;
					break;
				case TabsEnum.Tutorial:
					panelBaseOld = this.tutorialPanelSnapshoter;
					break;
				case TabsEnum.Activation:
					panelBaseOld = this.activationPanelSnapshoter;
					break;
			}

			switch(newTab)
			{
				case TabsEnum.Null:
					panelBaseNew = this.nullPanelSnapshoter;
					break;

				case TabsEnum.Devices:
					panelBaseNew = this.devicesPanelSnapshoter;
					break;

				case TabsEnum.About:
					panelBaseNew = this.aboutPanelSnapshoter;
					break;

				case TabsEnum.Settings:
					panelBaseNew = this.settingsPanelSnapshoter;
					break;
				case TabsEnum.Tutorial:
					panelBaseNew = this.tutorialPanelSnapshoter;
					break;
				case TabsEnum.Activation:
					panelBaseNew = this.activationPanelSnapshoter;
					break;
			}

			var currOffset = this.offset;
			// Example: with newTab < oldTab, currOffset is 30, so the old panel slides to +30 and
			// the new one starts at -30. Otherwise the old slides to -30 and the new starts at
			// +30.
			if (newTab < oldTab)
				currOffset = -this.offset;

			// Leaving the Null tab takes 10 ms instead of 200, so the first panel appears almost
			// at once.
			panelBaseOld.IsSnapshotShown = true;
			panelBaseOld.CreateAnimationList(this)
			.EasingFadeOut(new System.Windows.Duration(TimeSpan.FromMilliseconds(oldTab == TabsEnum.Null ? 10 : DURATION)), this.easeFunction, System.Windows.Media.Animation.FillBehavior.Stop)
			.EasingRenderTranslationSlideTo(new System.Windows.Duration(TimeSpan.FromMilliseconds(oldTab == TabsEnum.Null ? 10 : DURATION)), currOffset, null, this.easeFunction, null, System.Windows.Media.Animation.FillBehavior.Stop)
			.Begin(
			delegate
			{
				panelBaseOld.Visibility = System.Windows.Visibility.Collapsed;
				panelBaseOld.IsSnapshotShown = false;

				// On a cancel request the new panel is shown at full opacity and zero offset with
				// no animation, and the transition ends.
				if (this.animationCancelationObj.IsCancelationRequested)
				{
					panelBaseNew.Opacity = 1d;
					panelBaseNew.FindOrAddRenderTransform<System.Windows.Media.TranslateTransform>().X = 0;
					panelBaseNew.IsSnapshotShown = false;
					panelBaseNew.Visibility = System.Windows.Visibility.Visible;

					this.animationCancelationObj.SetFinished();
					return;
				}

				panelBaseNew.IsSnapshotShown = true;
				panelBaseNew.Opacity = 0;
				panelBaseNew.Visibility = System.Windows.Visibility.Visible;
				// Places the new panel on the side opposite to where the old one left.
				panelBaseNew.FindOrAddRenderTransform<System.Windows.Media.TranslateTransform>().X = -currOffset;

				// Panels that run their own appear animation are handed over at ContextIdle
				// priority, after pending layout and rendering, instead of getting the fade-in
				// below.
				if (panelBaseNew is ActivationClient.IPageAnimation)
				{
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Common.Core.Action(
					delegate
					{
						panelBaseNew.FindOrAddRenderTransform<System.Windows.Media.TranslateTransform>().X = 0;

						var anim = (panelBaseNew as ActivationClient.IPageAnimation);

						anim.AnimateAppear(oldTab == TabsEnum.Null);
						// The panel runs its own appear animation, so the transition ends here and a
						// queued tab change is released.
						this.animationCancelationObj.SetFinished();
					}));

					return;
				}

				// The new panel fades in and slides from -currOffset back to 0. Its completion
				// marks the transition finished.
				panelBaseNew.CreateAnimationList(this).EasingFadeIn(new System.Windows.Duration(TimeSpan.FromMilliseconds(DURATION)), this.easeFunction, System.Windows.Media.Animation.FillBehavior.Stop)
					.EasingRenderTranslationSlideTo(new System.Windows.Duration(TimeSpan.FromMilliseconds(DURATION)), 0, null, this.easeFunction, null, System.Windows.Media.Animation.FillBehavior.Stop)
					.Begin(
					delegate
					{
						panelBaseNew.IsSnapshotShown = false;
						this.animationCancelationObj.SetFinished();
					});
			});
		}

		public void AnimateAppear(TabsEnum tab)
		{
			
		}

		public void AnimateDisppear(TabsEnum tab)
		{
			
		}

		public bool AnimateOnlyChild()
		{
			return true;
		}
	}
}
