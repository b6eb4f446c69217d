/*
 * Colors icons fetched by key, converting each color string to a brush once and caching it so that
 * repeated colors share one frozen brush.
 */
using System.Collections.Generic;

public static class IconColoring
{
    static readonly System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
    static readonly Dictionary<string, System.Windows.Media.Brush> brushes = new Dictionary<string, System.Windows.Media.Brush>();

    public static NeatView.Controls.FlatIcon ApplyColor(string key, string color)
    {
        var icon = NeatView.Controls.FlatIcon.Get(key);
        // A null icon is returned unchanged, and its color string is never converted.
        if (icon != null)
            icon.Color = GetBrush(color);

        return icon;
    }

    static System.Windows.Media.Brush GetBrush(string color)
    {
        System.Windows.Media.Brush cached;
        if (brushes.TryGetValue(color, out cached))
            return cached;

        var brush = (System.Windows.Media.Brush)converter.ConvertFromString(color);
        // Freezing makes the shared cached brush immutable.
        brush.Freeze();
        brushes[color] = brush;
        return brush;
    }
}
