/*
 * A list item that exposes a picture, a name and a mounting flag as dependency properties, so its
 * XAML template can bind to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace PhoneStickAutoPlay.Controls {
    /// <summary>
    /// Инетрактивная логика для MountPointSelector.xaml
    /// </summary>
    public sealed partial class MountPointSelector : ListViewItem {
        public MountPointSelector() {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a null default, so an item has no image until one is set.
        /// </summary>
        public static readonly DependencyProperty PointImageProperty = DependencyProperty.Register("PointImage", typeof(BitmapSource), typeof(MountPointSelector), new UIPropertyMetadata(null));
        /// <summary>
        /// Defaults to an empty string, so a bound text shows nothing, not null, until a name is
        /// set.
        /// </summary>
        public static readonly DependencyProperty MountPointNameProperty = DependencyProperty.Register("MountPointName", typeof(String), typeof(MountPointSelector), new UIPropertyMetadata(""));
        /// <summary>
        /// Defaults to false and is changed only through the IsMounting wrapper or SetValue.
        /// </summary>
        public static readonly DependencyProperty IsMountingProperty = DependencyProperty.Register("IsMounting", typeof(Boolean), typeof(MountPointSelector), new UIPropertyMetadata(false));

        public BitmapSource PointImage {
            get { return (BitmapSource)GetValue(PointImageProperty); }
            set { SetValue(PointImageProperty, value); }
        }

        public string MountPointName {
            get { return (string)GetValue(MountPointNameProperty); }
            set { SetValue(MountPointNameProperty, value); }
        }

        public bool IsMounting {
            get { return (bool)GetValue(IsMountingProperty); }
            set { SetValue(IsMountingProperty, value); }
        }
    }
}
