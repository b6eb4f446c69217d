/*
 * Two one-way WPF value converters, each turning a bound value into an icon resource looked up
 * through the element passed at construction. The lookup happens on each conversion, so the
 * element must be able to reach the named resources. Converting back is not supported and throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

internal sealed class BoolToResourceConverter : IValueConverter {
	private readonly FrameworkElement _Element;

	public BoolToResourceConverter (FrameworkElement element) {
		this._Element = element;
	}
	public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
		// A true value gives the magnify icon and false gives the collapse icon; any value that is
		// not a bool makes the cast throw.
		return (bool) value ? this._Element.FindResource ("MagnifyIcon") : this._Element.FindResource ("CollapseIcon");
	}

	public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
		throw new NotSupportedException ();
	}
}

internal sealed class ScaleToResourceConverter : IValueConverter {
	private readonly FrameworkElement _Element;

	public ScaleToResourceConverter (FrameworkElement element) {
		this._Element = element;
	}
	public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
		// The threshold is inclusive: at exactly 1.0 the zoom-out icon is returned, and below it
		// (for example 0.83) the zoom-in icon.
		string URI = (double) value >= 1 ? "ZoomOutIcon" : "ZoomInIcon";

		return this._Element.FindResource (URI);
	}

	public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
		throw new NotSupportedException ();
	}
}
