/*
 * Maps a loudness number to one of three meter brushes by picking a resource key from its range
 * and resolving it through the root element's resources; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

internal sealed class VolumeIconConverter : IValueConverter {
    private readonly FrameworkElement _root;

    public VolumeIconConverter(FrameworkElement root) {
        this._root = root;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        // The unboxing cast needs a boxed double; null or any other boxed type throws before a
        // brush is chosen.
        var loudness = (double) value;
        
        var brushKey = "DefaultMeterBrush";
        
        // Values at or below 0.01 count as silence. Above 50 gives the insane brush, and anything
        // between gives the danger brush.
        if (loudness <= 0.01) {
            brushKey = "DefaultMeterBrush";
        } else if (loudness > 50) {
            brushKey = "InsaneMeterBrush";
        } else  {
            brushKey = "DangerMeterBrush";
        }
        
        // FindResource searches outward from _root and throws if no scope defines the key, so all
        // three keys must exist there.
        var brush = _root.FindResource(brushKey);
        return brush;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) {
        throw new NotImplementedException();
    }
}
