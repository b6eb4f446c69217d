/*
 * Base for value converters that can be used directly as XAML markup extensions. ProvideValue
 * hands out one shared instance of T, created on first use, and only one-way conversion is
 * supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace DalmeLio.Views.Converters
{
    public abstract class ValueConverterMarkupExtension<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        /// <summary>
        /// Static per closed generic type, so each T gets its own single instance shared by every
        /// XAML use.
        /// </summary>
        private static T _mConverter;

        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        protected ValueConverterMarkupExtension() :
        base()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _mConverter ?? (_mConverter = new T());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A two-way binding that uses this converter throws when it writes back.
            throw new NotSupportedException();
        }
    }
}
