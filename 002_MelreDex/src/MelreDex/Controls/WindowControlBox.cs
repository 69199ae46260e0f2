using System.Windows;
using System.Windows.Controls;

namespace MelreDex.Controls
{
    /// <summary>
    /// The close box of the product's borderless windows; CloseInvoked tells the window to close.
    /// </summary>
    public class WindowControlBox : UserControl
    {
        public event Common.Core.Action CloseInvoked;

        public WindowControlBox()
        {
            var closeButton = new Button { Content = "\u2715", Width = 30, Height = 24 };
            closeButton.Click += (s, e) =>
            {
                var handler = CloseInvoked;
                if (handler != null)
                    handler();
            };
            Content = closeButton;
        }
    }
}
