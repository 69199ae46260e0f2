// Stand-in for the maker's Common.UI render-transform helper: keeps an element's render transform as a
// TransformGroup and finds or adds the transform of a given type in it.
using System.Windows;
using System.Windows.Media;

namespace Common.UI.Helpers
{
	public static class RenderTransformExtender
	{
		public static TranslateTransform FindOrAddRenderTransform(this UIElement element)
		{
			return element.FindOrAddRenderTransform<TranslateTransform>();
		}

		public static T FindOrAddRenderTransform<T>(this UIElement element) where T : Transform, new()
		{
			int index = element.FindOrAddRenderTransformIndex<T>();
			return (T)((TransformGroup)element.RenderTransform).Children[index];
		}

		public static int FindOrAddRenderTransformIndex<T>(this UIElement element) where T : Transform, new()
		{
			var group = element.RenderTransform as TransformGroup;
			if (group == null || group.IsFrozen)
			{
				var old = element.RenderTransform;
				group = new TransformGroup();
				if (old != null && !old.Value.IsIdentity)
					group.Children.Add(old.IsFrozen ? old.Clone() : old);
				element.RenderTransform = group;
			}
			for (int i = 0; i < group.Children.Count; i++)
			{
				if (group.Children[i] is T)
					return i;
			}
			group.Children.Add(new T());
			return group.Children.Count - 1;
		}
	}
}
