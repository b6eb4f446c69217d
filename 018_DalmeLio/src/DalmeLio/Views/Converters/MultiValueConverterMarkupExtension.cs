/*
 * Base for multi-value converters that can be written inline in XAML as markup extensions.
 * ProvideValue returns one instance per converter type, created on first use, and ConvertBack
 * always throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace DalmeLio.Views.Converters
{
	public abstract class MultiValueConverterMarkupExtension<T> : MarkupExtension, IMultiValueConverter where T : class, new()
	{
		/// <summary>
		/// The field is static in a generic type, so each T caches its own instance.
		/// </summary>
		private static T _mConverter;

		public abstract object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture);

		protected MultiValueConverterMarkupExtension() { }

		public override object ProvideValue(IServiceProvider serviceProvider) => 
			_mConverter ?? (_mConverter = new T());

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => 
			throw new NotSupportedException();
	}
}
