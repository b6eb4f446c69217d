/*
 * Base for multi-value converters used directly as XAML markup extensions. Subclasses implement
 * Convert only, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace DalmeLio.Views.Converters
{
	public abstract class MultiValueConverterMarkupExtension<T> : MarkupExtension, IMultiValueConverter
		where T : class, new()
	{
		private static T _mConverter;

		protected MultiValueConverterMarkupExtension()
		{

		}

		public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);


		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// The static field exists once per closed generic type, so each converter type lazily
			// gets one shared instance, not the one XAML created.
			return _mConverter ?? (_mConverter = new T());
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
