/*
 * Turns a semicolon-separated string into tooltip text. Each non-empty entry goes on its own line,
 * with a line break after every colon inside it.
 */
using System.Globalization;
using System.Linq;
using NeatView.Converters;

namespace DalmeLio.Transfers.GUI.Converters
{
    public class ActiveItemsTooltipConverter : ValueConverterMarkupExtension<ActiveItemsTooltipConverter>
    {

        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null here and is returned unchanged, as blank strings
            // are.
            var input = value as string;
            if (string.IsNullOrWhiteSpace(input))
                return input;

            // Example: "A:1;;B:2" becomes "A:\n1" and "B:\n2", and the empty middle segment is
            // dropped.
            var lines = input.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)
                             .Select(label => label.Replace(":", ":\n"));

            return string.Join(System.Environment.NewLine, lines);
        }
    }
}
