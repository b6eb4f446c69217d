using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NeatView.Converters;

namespace DalmeLio.Dialogs.Views.Converters
{
	// Resolves a logo URI to the image shown for the current theme: on dark backgrounds a
	// <name>_light.<ext> variant is preferred, otherwise the logo's dark strokes are lifted.
	public class ThemedLogoConverter: MultiValueConverterMarkupExtension<ThemedLogoConverter>
	{
		public ThemedLogoConverter()
		{
		}

		private static readonly ConcurrentDictionary<string, ImageSource> cache = new ConcurrentDictionary<string, ImageSource>();

		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// A missing, non-string or empty first value shows nothing instead of throwing.
			if (values.Length == 0 || !(values[0] is string uriString) || string.IsNullOrEmpty(uriString)) return null;
			// A missing or non-bool second value counts as the light theme.
			bool darkTheme = values.Length > 1 && values[1] is bool b && b;
			// The key is the URI plus the theme flag, so one logo keeps a separate cached image
			// per theme. A null result from a failed load is cached too, so a broken URI is not
			// retried.
			return cache.GetOrAdd(uriString + (darkTheme ? "|dark" : "|light"), _ => LoadLogo(uriString, darkTheme));
		}

		private static ImageSource LoadLogo(string uriString, bool darkTheme)
		{
			try
			{
				if (darkTheme)
				{
					// Logos authored for light backgrounds blend into the dark UI, so prefer a
					// dedicated "_light" variant; otherwise the regular logo gets colour-corrected.
					var lightVariant = LoadLight(uriString);
					if (lightVariant != null) return lightVariant;
				}

				// A relative or malformed URI throws here and the logo resolves to null.
				var source = new BitmapImage(new Uri(uriString, UriKind.Absolute));
				return darkTheme ? ForDarkBackground(source) : source;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static ImageSource LoadLight(string uriString)
		{
			int dot = uriString.LastIndexOf('.');
			if (dot < 0) return null;

			// "logo.png" becomes "logo_light.png". The last dot is used, so a URI with no dot in
			// the file name puts the suffix before a dot earlier in the path.
			var lightUri = new Uri(uriString.Substring(0, dot) + "_light" + uriString.Substring(dot), UriKind.Absolute);
			try
			{
				// Only a variant found as an application resource counts. A missing or unreachable
				// one falls back to recolouring.
				if (Application.GetResourceStream(lightUri) == null) return null;
			}
			catch (Exception)
			{
				return null;
			}
			return new BitmapImage(lightUri);
		}

		// Lifts the dark, weakly coloured strokes of a logo so it stays legible on the dark UI,
		// leaving strongly coloured or light pixels and transparency untouched. Logos wider than
		// 560 pixels are downscaled first.
		public static BitmapSource ForDarkBackground(BitmapSource source)
		{
			BitmapSource working = source;
			// Caps the width at 560 with the same factor on both axes. A 1120-pixel logo is
			// halved, and the height keeps its aspect ratio.
			if (working.PixelWidth > 560)
			{
				double factor = 560.0 / working.PixelWidth;
				working = new TransformedBitmap(working, new ScaleTransform(factor, factor));
			}
			// The loop below assumes 4 bytes per pixel in B, G, R, A order, so any source format
			// is converted first.
			working = new FormatConvertedBitmap(working, PixelFormats.Bgra32, null, 0);

			int width = working.PixelWidth;
			int height = working.PixelHeight;
			int stride = width * 4;
			byte[] pixels = new byte[stride * height];
			working.CopyPixels(pixels, stride, 0);

			for (int i = 0; i < pixels.Length; i += 4)
			{
				// Fully transparent pixels are skipped and alpha is never changed.
				if (pixels[i + 3] != 0) CorrectPixel(pixels, i);
			}

			var result = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
			// The result is frozen so the cached image can be shared across threads and windows.
			result.Freeze();
			return result;
		}

		private static void CorrectPixel(byte[] pixels, int i)
		{
			double blue = pixels[i];
			double green = pixels[i + 1];
			double red = pixels[i + 2];
			double max = Math.Max(red, Math.Max(green, blue));
			double min = Math.Min(red, Math.Min(green, blue));
			double chroma = max - min;
			double lightness = (max + min) / 2.0 / 255.0;

			// Weight is near 1 only for low chroma (below 48) and lightness below 0.62, fading to
			// 0 by chroma 112 or lightness 0.80. Pure black gives 1; a saturated red (chroma 255)
			// gives 0.
			double achromatic = (1 - ScaleStep(48, 112, chroma)) * (1 - ScaleStep(0.62, 0.80, lightness));
			// Pixels with almost no weight are left as they are, which skips the rest of the
			// maths.
			if (achromatic <= 0.001) return;

			// Dark strokes are remapped to a light tone with the same hue and saturation.
			double targetLightness = 0.92 - 0.25 * lightness;
			double newRed, newGreen, newBlue;
			// Near-zero chroma would make the saturation and ratio below divide by zero, so grey
			// pixels are set straight to the target grey. Black (lightness 0) becomes 0.92 × 255 ≈
			// 235.
			if (chroma < 0.5)
			{
				double gray = targetLightness * 255;
				newRed = newGreen = newBlue = gray;
			}
			else
			{
				// HSL saturation. Lightness is never 0 or 1 here, because chroma is at least 0.5,
				// so the divisor stays above zero.
				double saturation = chroma / 255.0 / (1.0 - Math.Abs(2.0 * lightness - 1.0));
				double chromaTarget = (1.0 - Math.Abs(2.0 * targetLightness - 1.0)) * saturation * 255;
				double ratio = chromaTarget / chroma;
				double offset = targetLightness * 255 - chromaTarget / 2.0;
				// This is the minimum channel (max + min) / 2 − (max − min) / 2. Each channel's
				// distance from it is scaled by ratio and shifted to the new minimum, offset, so
				// hue is kept.
				double preserved = lightness * 255 - chroma / 2.0;
				newRed = (red - preserved) * ratio + offset;
				newGreen = (green - preserved) * ratio + offset;
				newBlue = (blue - preserved) * ratio + offset;
			}

			pixels[i] = Blend(blue, newBlue, achromatic);
			pixels[i + 1] = Blend(green, newGreen, achromatic);
			pixels[i + 2] = Blend(red, newRed, achromatic);
		}

		private static double ScaleStep(double low, double high, double value)
		{
			// Clamped to 0..1, then smoothstep: the value at low gives 0, at high gives 1, and the
			// midpoint gives 0.5.
			double t = Math.Min(1, Math.Max(0, (value - low) / (high - low)));
			return t * t * (3 - 2 * t);
		}

		private static byte Blend(double original, double adjusted, double factor)
		{
			// Linear blend by factor, rounded and clamped to 0..255. Overshoot from the remap
			// cannot wrap around the byte.
			return (byte)Math.Min(255, Math.Max(0, Math.Round(original + (adjusted - original) * factor)));
		}
	}
}
