using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace NeatView.Converters
{
    /// <summary>
    /// Base for multi-value converters usable directly as XAML markup; one shared instance per
    /// converter type. Conversion is one-way.
    /// </summary>
    public abstract class MultiValueConverterMarkupExtension<T> : MarkupExtension, IMultiValueConverter where T : class, new()
    {
        private static T _converter;

        protected MultiValueConverterMarkupExtension()
        {
        }

        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ??= new T();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
