using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using DalmeLio.Browser.Item;

namespace DalmeLio.Browser.Converters
{
    /// <summary>
    /// Turns the open folder into the parts of the address bar. Each part carries the index that
    /// BrowserNavigation.BreadCrumbNavigationCommand takes: the position of the segment in the
    /// folder's path split at '/' (the leading slash is dropped for folders without an account,
    /// as BrowserNavigation does). Empty segments (the root) get no part of their own.
    /// </summary>
    public class BreadCrumbConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parts = new List<BreadCrumbPart>();
            if (value is not BrowserItemViewModel folder || string.IsNullOrEmpty(folder.FullName))
            {
                return parts;
            }

            var path = folder.Account == null ? folder.FullName.TrimStart('/') : folder.FullName;
            var segments = path.Split('/');
            for (var i = 0; i < segments.Length; i++)
            {
                if (!string.IsNullOrEmpty(segments[i]))
                {
                    parts.Add(new BreadCrumbPart(segments[i], i));
                }
            }

            return parts;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// One segment of the address bar.
    /// </summary>
    public sealed class BreadCrumbPart
    {
        public BreadCrumbPart(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; }

        public int Index { get; }
    }
}
