using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MusicPlayer.View
{
    /// <summary>
    /// The "EqualizerAnimation" converter of the player view: a track's IsPlaying shows the
    /// equalizer animation (Visible) beside the playing track and hides it (Collapsed) elsewhere.
    /// </summary>
    internal sealed class PlayerResource : IValueConverter
    {
        private readonly FrameworkElement _root;

        public PlayerResource(FrameworkElement root)
        {
            _root = root;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isPlaying && isPlaying ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
