/*
 * Code-behind for the bottom bar: its StatusText dependency property holds the status line, and
 * the static SetStatus writes it on the most recently constructed instance.
 */
using MelreDex;
using PhoneStick.Presenters;
using System.Windows;
using System.Windows.Controls;

namespace PhoneStick.MainControls
{
    /// <summary>
    /// Логика взаимодействия для BottomMenu.xaml
    /// </summary>
    public sealed partial class BottomMenu : UserControl
    {
        public BottomMenu()
        {
	    this.InitializeComponent();
            Current = this;
        }

        public static readonly DependencyProperty StatusTextProperty =
           DependencyProperty.Register("StatusText", typeof(string), typeof(BottomMenu), new UIPropertyMetadata(string.Empty));
        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }


        public static BottomMenu Current
        {
            get;
            private set;
        }

        static object _statusTextLockObj = new object();
        /// <summary>
        /// A BottomMenu must already have been constructed, because Current is null until then, and
        /// the call must run on the thread that owns that control; the lock only stops concurrent
        /// callers from interleaving.
        /// </summary>
        public static void SetStatus(string text)
        {
            lock (_statusTextLockObj)
            {
                Current.StatusText = text;
            }
        }
    }
}
