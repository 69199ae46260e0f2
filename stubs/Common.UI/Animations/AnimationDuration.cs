// Part of the Common.UI animation stand-in: a duration given as milliseconds, a TimeSpan or a Duration.
using System;
using System.Windows;

namespace Common.UI.Animations
{
	public struct AnimationDuration
	{
		public TimeSpan Value;

		public static implicit operator AnimationDuration(int milliseconds)
		{
			return new AnimationDuration { Value = TimeSpan.FromMilliseconds(milliseconds) };
		}

		public static implicit operator AnimationDuration(TimeSpan value)
		{
			return new AnimationDuration { Value = value };
		}

		public static implicit operator AnimationDuration(Duration value)
		{
			return new AnimationDuration { Value = value.HasTimeSpan ? value.TimeSpan : TimeSpan.Zero };
		}
	}
}
