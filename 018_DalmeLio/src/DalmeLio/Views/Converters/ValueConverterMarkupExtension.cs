/*
 * Base for single-value converters used directly in XAML. Every use of a converter type gets the
 * same lazily created T, and ConvertBack throws NotSupportedException, so writing back through a
 * two-way binding fails.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace DalmeLio.Views.Converters
{
	public abstract class ValueConverterMarkupExtension<T> : MarkupExtension, IValueConverter where T : class, new()
	{
		/// <summary>
		/// The cached instance is a fresh T, not the markup object the parser created.
		/// </summary>
		private static T _mConverter;

		public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

		protected ValueConverterMarkupExtension() { }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return _mConverter ?? (_mConverter = new T());
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => 
			throw new NotSupportedException();
	}
}
