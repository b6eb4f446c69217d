/*
 * Value converter that turns a string name into a bitmap from the configured icon folder. It
 * returns null when there is no name or when loading fails.
 */
using System;
using System.Globalization;
using System.Windows.Media.Imaging;
using DalmeLio.Views.Converters;

namespace App.Views
{
    public sealed class BitmapImageConverter : ValueConverterMarkupExtension<BitmapImageConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            string path = value as string;
            if (string.IsNullOrEmpty(path)) return null;
            try
            {
                // The name is lowercased and given an .ico extension, e.g. "Zip" becomes
                // "{IconPath}\zip.ico".
                return new BitmapImage(new Uri($@"{BackupKit.Misc.CoreConfig.User.IconPath}\" + path.ToLowerInvariant() + @".ico", UriKind.Absolute));

            }
            catch
            {
                return null;
            }
        }
    }
}
