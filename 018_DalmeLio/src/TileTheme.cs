/*
 * Holds four read-only brushes for a tile. Private helpers copy a colour with a new alpha and
 * freeze a Freezable when it can be frozen.
 */
using System.Windows;
using System.Windows.Media;
using NeatView;

public sealed class TileTheme
{
    public Brush TileBackground { get; }
    public Brush BorderBrush { get; }
    public Brush HoverBrush { get; }
    public Brush IconBrush { get; }

    private static Color WithA(Color c, byte a) => Color.FromArgb(a, c.R, c.G, c.B);

    private static T Freeze<T>(T f) where T : Freezable
    {
        if (f.CanFreeze)
        {
            f.Freeze();
        }
        return f;
    }
}
