using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace NeatView.Converters
{
    /// <summary>
    /// Base for value converters usable directly as XAML markup (<c>{conv:MyConverter}</c>).
    /// One shared instance per converter type serves every use, so converters must be stateless;
    /// conversion is one-way.
    /// </summary>
    public abstract class ValueConverterMarkupExtension<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        private static T _converter;

        protected ValueConverterMarkupExtension()
        {
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ??= new T();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
