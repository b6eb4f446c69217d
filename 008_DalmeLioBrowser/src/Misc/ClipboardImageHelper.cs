/*
 * Reads an image from the clipboard, trying PNG data first, then a raw device-independent bitmap,
 * then WPF's own clipboard image. GetPng and GetDib each return null when their format is absent
 * or unusable, so GetImage falls through the chain, and any failure is logged and returned as
 * null. Each returned bitmap is frozen where possible so other threads can use it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Serilog;

namespace DalmeLio.Browser.Misc
{
    public static class ClipboardImageHelper
    {
        /// <summary>
        /// Clipboard names for PNG data, tried in this order; the first one that decodes wins.
        /// </summary>
        private static readonly string[] PngFormats = new[] {"PNG", "image/png"};

        public static BitmapSource GetImage()
        {
            try
            {
                IDataObject data = Clipboard.GetDataObject();
                if (data == null)
                    return null;

                return GetPng(data) ?? GetDib(data) ?? (Clipboard.ContainsImage() ? Freeze(Clipboard.GetImage()) : null);
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "Reading image from clipboard failed");
                return null;
            }
        }

        /// <summary>
        /// Checks GetDataPresent first; any exception while reading is logged and returns null, so
        /// one bad format does not stop the others from being tried.
        /// </summary>
        private static object TryGetData(IDataObject data, string format)
        {
            try
            {
                return data.GetDataPresent(format) ? data.GetData(format) : null;
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "Reading clipboard format {Format} failed", format);
                return null;
            }
        }

        private static BitmapSource GetPng(IDataObject data)
        {
            foreach (var format in PngFormats)
            {
                var raw = TryGetData(data, format);
                if (raw == null)
                    continue;

                // Data may arrive as a stream or as a byte array; anything else skips this format.
                Stream stream = raw as Stream;
                if (stream == null)
                {
                    byte[] bytes = raw as byte[];
                    if (bytes != null)
                        stream = new MemoryStream(bytes);
                }

                if (stream == null)
                    continue;

                try
                {
                    // Rewinds because a provided stream may not be at its start; OnLoad reads all
                    // pixels now, so the stream is not needed afterwards.
                    stream.Position = 0;
                    var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    if (decoder.Frames.Count > 0)
                        return Freeze(decoder.Frames[0]);
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, "Decoding clipboard format {Format} failed", format);
                }
            }

            return null;
        }

        /// <summary>
        /// Decodes a packed DIB by hand; only uncompressed or bitfield images at 24 or 32 bits are
        /// accepted, and anything else returns null for the next fallback.
        /// </summary>
        private static BitmapSource GetDib(IDataObject data)
        {
            var raw = TryGetData(data, DataFormats.Dib);
            MemoryStream stream = raw as MemoryStream;
            if (stream == null)
                return null;

            var block = stream.ToArray();
            // Fewer than 40 bytes cannot hold the info header whose fields are read below.
            if (block.Length < 40)
                return null;

            var headerSize = BitConverter.ToInt32(block, 0);
            var width = BitConverter.ToInt32(block, 4);
            var height = BitConverter.ToInt32(block, 8);
            var bitCount = BitConverter.ToInt16(block, 14);
            var compression = BitConverter.ToInt32(block, 16);

            // 0 = BI_RGB (uncompressed), 3 = BI_BITFIELDS
            if (compression != 0 && compression != 3)
                return null;

            if (bitCount != 24 && bitCount != 32)
                return null;
            // A negative height marks a top-down DIB; zero height or a width that is zero or
            // negative is rejected.
            if (width <= 0 || height == 0)
                return null;

            var topDown = height < 0;
            var absHeight = Math.Abs(height);
            // Rows are padded to 4 bytes. Example: width 3 at 24 bits gives (72+31)/32 = 3 words,
            // so the stride is 12 bytes.
            var stride = ((width * bitCount + 31) / 32) * 4;
            // With BI_BITFIELDS, three 4-byte colour masks follow the header before the pixels
            // start.
            var pixelOffset = headerSize + (compression == 3 ? 12 : 0);

            // Long arithmetic keeps this size check from overflowing for large dimensions; a block
            // too short for all rows returns null.
            if ((long) block.Length - pixelOffset < (long) stride * absHeight)
                return null;

            // rows are stored bottom-up; BitmapSource.Create expects top-down pixels
            var pixels = new byte[stride * absHeight];
            for (var i = 0; i < absHeight; i++)
            {
                // Top-down data is copied in order, and bottom-up data is flipped row by row.
                var sourceRow = topDown ? i : absHeight - 1 - i;
                Buffer.BlockCopy(block, pixelOffset + sourceRow * stride, pixels, i * stride, stride);
            }

            var format = bitCount == 32 ? PixelFormats.Bgra32 : PixelFormats.Bgr24;

            if (bitCount == 32)
            {
                // 32-bit screenshots often carry an unset alpha byte; treat a fully transparent bitmap as opaque
                bool hasAlpha = false;
                for (var i = 3; i < pixels.Length; i += 4)
                {
                    if (pixels[i] != 0)
                    {
                        hasAlpha = true;
                        break;
                    }
                }

                if (!hasAlpha)
                {
                    for (var i = 3; i < pixels.Length; i += 4)
                        pixels[i] = 255;
                }
            }

            // Creates the bitmap at a fixed 96 dpi; the DIB's own resolution fields are not read.
            var source = BitmapSource.Create(width, absHeight, 96, 96, format, null, pixels, stride);
            return Freeze(source);
        }

        /// <summary>
        /// Freezing makes the bitmap read-only; a null source or one that cannot be frozen is
        /// returned unchanged.
        /// </summary>
        private static BitmapSource Freeze(BitmapSource source)
        {
            if (source != null && source.CanFreeze)
                source.Freeze();
            return source;
        }
    }
}
