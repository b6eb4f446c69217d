/*
 * Returns theme color strings by choosing dark or light variants from the luminance of an
 * application background brush, and tints icons with frozen brushes cached per color string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using NeatView.Controls;

public static class ThemeHelper
{
    private static readonly BrushConverter Converter = new BrushConverter();
    private static readonly Dictionary<string, Brush> BrushCache = new Dictionary<string, Brush>();

    public static string PrimaryText()
    {
        return Pick(StringTable.Lookup(-1905539835), StringTable.Lookup(-1905539821));
    }

    public static string SecondaryText()
    {
        return Pick(StringTable.Lookup(-1905539807), StringTable.Lookup(-1905539793));
    }

    public static string AccentColor()
    {
        return Pick(StringTable.Lookup(-1905539779), StringTable.Lookup(-1905539381));
    }

    public static string BorderColor()
    {
        return Pick(StringTable.Lookup(-1905539367), StringTable.Lookup(-1905539353));
    }

    public static string ErrorColor()
    {
        return Pick(StringTable.Lookup(-1905539339), StringTable.Lookup(-1905539453));
    }

    public static string HoverColor()
    {
        return Pick(StringTable.Lookup(-1905539439), StringTable.Lookup(-1905539425));
    }

    public static string SelectionColor()
    {
        return Pick(StringTable.Lookup(-1905539411), StringTable.Lookup(-1905539397));
    }

    public static FlatIcon TintedIcon(string iconName, string color)
    {
        FlatIcon icon = FlatIcon.Get(iconName);
        if (icon != null)
            icon.Color = GetBrush(color);

        return icon;
    }

    /// <summary>
    /// The first argument is the dark variant, so each public color method passes its dark value
    /// before its light one.
    /// </summary>
    private static string Pick(string darkValue, string lightValue)
    {
        if (!IsDarkTheme())
            return lightValue;

        return darkValue;
    }

    /// <summary>
    /// Reports dark below 0.5 luminance, and also when there is no Application, the resource is
    /// missing or not a SolidColorBrush, or the lookup throws.
    /// </summary>
    private static bool IsDarkTheme()
    {
        try
        {
            var background = Application.Current?.TryFindResource(StringTable.Lookup(-1905529594)) as SolidColorBrush;
            if (background != null)
                return RelativeLuminance(background.Color) < 0.5;
        }
        catch
        {
        }

        return true;
    }

    /// <summary>
    /// The weights sum to 1, so results lie between 0 and 1: white gives 1.0 and reads as light,
    /// while mid gray 128 linearizes to about 0.216 per channel and reads as dark.
    /// </summary>
    private static double RelativeLuminance(Color color)
    {
        return 0.2126 * LinearizeChannel(color.R) + 0.7152 * LinearizeChannel(color.G) + 0.0722 * LinearizeChannel(color.B);
    }

    private static Brush GetBrush(string color)
    {
        Brush cached;
        // The cache is keyed by the exact string, so different spellings of one color get separate
        // brushes; an unparseable string throws from the converter before anything is cached.
        if (BrushCache.TryGetValue(color, out cached))
            return cached;

        var brush = (Brush)Converter.ConvertFromString(color);
        brush.Freeze();
        BrushCache[color] = brush;
        return brush;
    }

    /// <summary>
    /// Channel 10 gives 0.0392, at or below 0.03928, so it is divided by 12.92 to about 0.00304;
    /// larger channels use the 2.4 power curve.
    /// </summary>
    internal static double LinearizeChannel(byte channel)
    {
        double value = channel / 255d;
        if (!(value <= 0.03928))
            return Math.Pow((value + 0.055) / 1.055, 2.4);

        return value / 12.92;
    }
}
