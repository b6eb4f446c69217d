/*
 * Gives the display name of a file entry, and null for any other value.
 */
using System;
using System.Globalization;
using DalmeLio.Core.Models;
using NeatView.Converters;

namespace DalmeLio.Transfers.GUI.Converters {
    public class FolderNameConverter : ValueConverterMarkupExtension<FolderNameConverter> {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            
            if (value is FileEntryBase f) {
                //To show "[Account name]:/" out of "[Account name]:"
                if (f.AccountId == 1000 && f.Name.EndsWith(Constants.SourcePathNameSuffix))
                    return Constants.SourcePathPrefixLeft + f.Name.Trim(':') + Constants.SourcePathSuffixRight;

                return f.Name;
            }

            return null;
        }
    }
}
