// Stand-in for the maker's Common.UI TextBlock helper: sets a text whose line breaks become LineBreak inlines.
using System.Windows.Controls;
using System.Windows.Documents;

namespace Common.UI.ControlExtenders
{
	public static class TextBlockExtender
	{
		public static void SetTextForInlines(this TextBlock textBlock, string text)
		{
			textBlock.Inlines.Clear();
			if (text == null)
				return;
			var lines = text.Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				if (i > 0)
					textBlock.Inlines.Add(new LineBreak());
				textBlock.Inlines.Add(new Run(lines[i]));
			}
		}
	}
}
