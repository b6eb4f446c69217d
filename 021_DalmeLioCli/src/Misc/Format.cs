/*
 * Formats values for text output: sizes through CommonHelper.FormatSize, and dates in invariant
 * culture with a 24-hour clock, or a dash when there is no date.
 */
using System;
using System.Globalization;
using DalmeLio.Core.Misc;

namespace DalmeLio.Cli.Misc
{
    internal static class Format
    {
        public static string Size(long bytes) => CommonHelper.FormatSize(bytes);

        public static string Date(DateTime? date) => date.HasValue ? date.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : "—";
    }
}
