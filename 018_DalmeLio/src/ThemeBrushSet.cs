/*
 * Holds an immutable set of five brushes and builds it from a color found in the application
 * resources under the given key. When the key does not resolve to a solid color, it falls back to
 * a default set. The helpers compute sRGB luminance and contrast and nudge a color toward white or
 * black until it reads against the theme background.
 */
using System;
using System.Windows;
using System.Windows.Media;

public sealed partial class ThemeBrushSet
{
    private readonly Brush _background;
    private readonly Brush _borderBrush;
    private readonly Brush _foreground;
    private readonly Brush _hover;
    private readonly Brush _press;

    private ThemeBrushSet(Brush background, Brush borderBrush, Brush foreground, Brush hover, Brush press)
    {
        _background = background;
        _borderBrush = borderBrush;
        _foreground = foreground;
        _hover = hover;
        _press = press;
    }

    public Brush Background => _background;
    public Brush BorderBrush => _borderBrush;
    public Brush Foreground => _foreground;
    public Brush Hover => _hover;
    public Brush Press => _press;

    public static ThemeBrushSet Create(string hex, bool usePremulAlpha)
    {
        var color = TryGetColor(hex);
        if (!color.HasValue)
        {
            return CreateDefault();
        }

        return CreateLegible(color.Value, usePremulAlpha);
    }

    private static Color EnsureReadableOnThemeBase(Color clr)
    {
        // The background comes from DarkBackground, then FallbackBackground, then white; its
        // luminance decides whether colors are lightened or darkened.
        var themeBackgroundBrush = TryGetColor("DarkBackground") ?? TryGetColor("FallbackBackground") ?? Colors.White;
        var themeLuminance = RelativeLuminance(themeBackgroundBrush);
        bool isDarkTheme = themeLuminance < 0.5;

        Color adjusted = clr;

        // Runs at most 14 steps of 9% blending and stops once contrast reaches 4.0. After the last
        // step the color is returned even if it is still below. Example on white: gray 200 has a
        // contrast of about 1.7, so it darkens to 182 and retries.
        for (int i = 0; i < 14; i++)
        {
            var contrast = ContrastRatio(adjusted, themeBackgroundBrush);
            if (contrast >= 4.0)
            {
                break;
            }

            adjusted = isDarkTheme ? LightenByBlend(adjusted, 0.09f) : DarkenByBlend(adjusted, 0.09f);
        }

        return adjusted;
    }


    private static double ContrastRatio(Color a, Color b)
    {
        double lumA = RelativeLuminance(a);
        double lumB = RelativeLuminance(b);

        double lighter = lumA > lumB ? lumA : lumB;
        double darker = lumA > lumB ? lumB : lumA;

        // Symmetric in its arguments; ranges from 1 for equal colors to 21 for black on white,
        // since (1 + 0.05) / (0 + 0.05) = 21.
        return (lighter + 0.05) / (darker + 0.05);
    }

    private static double RelativeLuminance(Color clr)
    {
        /*
            sRGB relative luminance per WCAG.
            Each channel is first linearized (gamma-decoded) then weighted:
                Y = 0.2126 R + 0.7152 G + 0.0722 B
            Range: 0 (black) ... 1 (white).
        */

        return 0.2126 * Linearize(clr.R) + 0.7152 * Linearize(clr.G) + 0.0722 * Linearize(clr.B);
    }

    private static double Linearize(byte channel)
    {
        double s = channel / 255.0;
        return s <= 0.03928 ? s / 12.92 : Math.Pow((s + 0.055) / 1.055, 2.4);
    }

    private static Color DarkenByBlend(Color clr, float amount)
    {
        // Scales each channel toward zero and truncates, e.g. 200 * 0.91 = 182. FromRgb sets full
        // opacity, so the input alpha is dropped.
        byte r = (byte)(clr.R * (1f - amount));
        byte g = (byte)(clr.G * (1f - amount));
        byte b = (byte)(clr.B * (1f - amount));
        return Color.FromRgb(r, g, b);
    }

    private static Color LightenByBlend(Color clr, float amount)
    {
        // Moves each channel the given fraction of its distance to 255, then truncates, e.g. 100 +
        // 155 * 0.09 = 113.95 gives 113. The result never exceeds 255.
        byte r = (byte)(clr.R + (255 - clr.R) * amount);
        byte g = (byte)(clr.G + (255 - clr.G) * amount);
        byte b = (byte)(clr.B + (255 - clr.B) * amount);
        return Color.FromRgb(r, g, b);
    }

    private static Color? TryGetColor(string key)
    {
        // Null when there is no application, the key is missing, or the resource is not a
        // SolidColorBrush.
        var brush = Application.Current?.TryFindResource(key) as SolidColorBrush;
        return brush?.Color;
    }

    private static Color ApplyPremulOpacity(Color clr, byte alpha)
    {
        return Color.FromArgb(alpha, clr.R, clr.G, clr.B);
    }

    private static T FreezeIfPossible<T>(T freezable) where T : Freezable
    {
        if (freezable.CanFreeze)
        {
            freezable.Freeze();
        }

        return freezable;
    }


}
