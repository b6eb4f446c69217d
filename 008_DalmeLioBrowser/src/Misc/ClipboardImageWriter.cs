using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DalmeLio.Browser.Misc
{
    /// <summary>
    /// Writes an image to the Win32 clipboard in PNG and CF_DIB form. All clipboard calls for one
    /// write stay on the calling thread, between a single open and close.
    /// </summary>
    public static class ClipboardImageWriter
    {
        #region Win32 API

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseClipboard();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool EmptyClipboard();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint RegisterClipboardFormat(string lpszFormat);

        [DllImport("user32.dll")]
        private static extern IntPtr GetOpenClipboardWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// Waits until a message of the requested kinds arrives for the thread or the time-out elapses.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint MsgWaitForMultipleObjectsEx(uint nCount, IntPtr[] pHandles, int dwMilliseconds, uint dwWakeMask, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        #endregion Win32 API

        // Clipboard format name under which PNG images are registered.
        private const string PngFormatName = "PNG";

        // Standard clipboard data format for a device-independent bitmap.
        private const uint CF_DIB = 8;

        // GlobalAlloc flag that makes the allocated memory movable.
        private const uint GMEM_MOVEABLE = 0x0002;

        // Wake mask for messages sent by another thread or application.
        private const uint QS_SENDMESSAGE = 0x0040;

        // PeekMessage option that processes pending sent messages without removing posted ones.
        private const uint PM_QS_SENDMESSAGE = QS_SENDMESSAGE << 16;

        // Clipboard opening is retried for a short while to give other applications
        // time to release the clipboard before giving up.
        private const int OpenClipboardAttempts = 10;

        // Interval between successive attempts to open the clipboard.
        private const int OpenClipboardRetryIntervalMilliseconds = 50;

        // Put the image into the clipboard in multiple formats.
        // Apps pick the richest format they recognize (e.g. PNG for alpha-aware editors,
        // CF_DIB for legacy Office-like consumers).
        public static void SetImage(BitmapSource image)
        {
            // A null image is rejected before any window is created or the clipboard is opened.
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            // Both encodings run before the clipboard is opened, so an encoding failure never
            // leaves the clipboard emptied or held open.
            byte[] pngBytes = EncodeAsPng(image);
            byte[] dibBytes = EncodeAsDib(image);

            // Clipboard assignment requires a window handle as the owner. Create a transient
            // message-only HWND source to act as the clipboard owner; it is disposed
            // immediately after the clipboard write.
            HwndSourceParameters parameters = new HwndSourceParameters("ClipboardOwner")
            {
                ParentWindow = new IntPtr(-3), // HWND_MESSAGE: message-only window
                WindowStyle = 0,
            };

            // The owner window has to outlive the CloseClipboard call, so the close stays inside
            // this using block.
            using (HwndSource source = new HwndSource(parameters))
            {
                IntPtr ownerHandle = source.Handle;
                OpenClipboardOrThrow(ownerHandle);
                try
                {
                    // EmptyClipboard makes the owner window the clipboard owner and drops every
                    // earlier format. Without it, SetClipboardData would add to the previous
                    // contents instead of replacing them.
                    if (!EmptyClipboard())
                    {
                        throw new Win32Exception();
                    }

                    // Set PNG format first so the richest consumers see it.
                    uint pngFormat = RegisterClipboardFormat(PngFormatName);
                    // If this call throws, the finally block still closes the clipboard. The
                    // clipboard is then left empty or holding only PNG.
                    SetClipboardBytes(pngFormat, pngBytes);
                    SetClipboardBytes(CF_DIB, dibBytes);
                }
                finally
                {
                    // Runs even when a write fails, so the clipboard is never left open for other
                    // programs.
                    CloseClipboard();
                }
            }
        }

        // OpenClipboard only succeeds when no other application currently holds the clipboard.
        // The retry loop gives transient locks a chance to clear before the operation fails.
        // The process that still holds the clipboard open is reported in the error.
        private static void OpenClipboardOrThrow(IntPtr ownerHandle)
        {
            // The loop has no condition of its own. It ends only by returning on success or by
            // throwing on the last attempt, so it waits at most about 9 × 50 ms.
            for (int attempt = 1; ; attempt++)
            {
                if (OpenClipboard(ownerHandle))
                {
                    return;
                }

                // The error is read straight after the failed call, before any other P/Invoke can
                // overwrite it.
                int error = Marshal.GetLastWin32Error();

                // The message text says "10" literally and must change if OpenClipboardAttempts
                // changes.
                if (attempt == OpenClipboardAttempts)
                {
                    throw new Win32Exception(error, "OpenClipboard failed after "
                        + "10 attempts. The clipboard is held by another application: "
                        + ClipboardOwnerDescription()
                        + ". Typically this is a tool that monitors clipboard contents and holds the clipboard "
                        + "open while it reads or rewrites them.");
                }

                // Wait for messages sent to this thread instead of sleeping, so that requests
                // from the current clipboard holder can be served between attempts.
                MsgWaitForMultipleObjectsEx(0, null, OpenClipboardRetryIntervalMilliseconds, QS_SENDMESSAGE, 0);

                // Dispatch pending sent messages before the next OpenClipboard attempt.
                NativeMessage message;
                // PM_QS_SENDMESSAGE only delivers sent messages. Posted messages stay in the queue
                // for the thread's normal message loop.
                PeekMessage(out message, IntPtr.Zero, 0, 0, PM_QS_SENDMESSAGE);
            }
        }

        // Describes the process whose window currently holds the clipboard open.
        private static string ClipboardOwnerDescription()
        {
            // A zero handle here can also mean the clipboard was released after the last failed
            // attempt.
            IntPtr ownerWindow = GetOpenClipboardWindow();
            if (ownerWindow == IntPtr.Zero)
            {
                return "(no owner window registered)";
            }

            uint processId;
            GetWindowThreadProcessId(ownerWindow, out processId);

            try
            {
                // This can throw if the process has exited since its id was read, or if the id is
                // 0. In that case the raw id is reported instead.
                return Process.GetProcessById((int)processId).ProcessName;
            }
            catch (Exception)
            {
                // Catching everything keeps the lookup from replacing the clipboard error that is
                // about to be thrown.
                return "owner process id: " + processId.ToString();
            }
        }

        private static byte[] EncodeAsPng(BitmapSource source)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            // A single frame is enough because the clipboard PNG holds one image.
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        // CF_DIB: BITMAPINFOHEADER + BGR pixels, rows bottom-up, each row padded to 4-byte boundary.
        // The source is converted to BGRA and each pixel is composited onto white, because
        // consumers of this format ignore alpha.
        private static byte[] EncodeAsDib(BitmapSource source)
        {
            // Converting to Bgra32 gives a fixed 4-byte layout whatever the source format, so the
            // offsets below hold for every input.
            FormatConvertedBitmap converted = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);

            int width = converted.PixelWidth;
            int height = converted.PixelHeight;

            int sourceStride = width * 4;
            byte[] bgraPixels = new byte[sourceStride * height];
            converted.CopyPixels(bgraPixels, sourceStride, 0);

            // Rows are rounded up to whole DWORDs. For example, width 5 gives 15 bytes, padded to
            // 16. The padding bytes stay zero from array allocation.
            int rowStride = ((width * 3) + 3) & ~3;  // pad to DWORD
            // 40 is the size of BITMAPINFOHEADER. There is no colour table, because 24-bit
            // uncompressed images need none.
            byte[] bmpBytes = new byte[40 + (rowStride * height)];
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream(bmpBytes)))
            {
                writer.Write((int)40);                                          // biSize
                writer.Write((int)width);                                       // biWidth
                // A positive height marks the rows as stored bottom-up, which matches destRow
                // below.
                writer.Write((int)height);                                      // biHeight
                writer.Write((short)1);                                         // biPlanes
                writer.Write((short)24);                                        // biBitCount
                // 0 is BI_RGB, meaning uncompressed.
                writer.Write((int)0);                                           // biCompression
                writer.Write((int)(rowStride * height));                        // biSizeImage
                writer.Write((int)PixelsPerMeter(source.DpiX));                 // biXPelsPerMeter
                writer.Write((int)PixelsPerMeter(source.DpiY));                 // biYPelsPerMeter
                writer.Write((int)0);                                           // biClrUsed
                writer.Write((int)0);                                           // biClrImportant
            }

            for (int row = 0; row < height; row++)
            {
                int sourceRow = row * sourceStride;
                // Source row 0 is the top row, so it is written last in the DIB. For example, with
                // height 3, row 0 goes to offset 40 + 2 × rowStride.
                int destRow = 40 + ((height - 1 - row) * rowStride);
                for (int col = 0; col < width; col++)
                {
                    int sourceIndex = sourceRow + (col * 4);
                    int destIndex = destRow + (col * 3);
                    byte alpha = bgraPixels[sourceIndex + 3];
                    int inverseAlpha = 255 - alpha;
                    // Composite each pixel onto opaque white.
                    bmpBytes[destIndex + 0] = (byte)(((bgraPixels[sourceIndex + 0] * alpha) + (255 * inverseAlpha)) / 255);
                    bmpBytes[destIndex + 1] = (byte)(((bgraPixels[sourceIndex + 1] * alpha) + (255 * inverseAlpha)) / 255);
                    bmpBytes[destIndex + 2] = (byte)(((bgraPixels[sourceIndex + 2] * alpha) + (255 * inverseAlpha)) / 255);
                }
            }

            return bmpBytes;
        }

        // Convert a BitmapSource DPI value into pixels per meter for the DIB header.
        private static int PixelsPerMeter(double dpi)
        {
            // The negated comparison also catches NaN. A value of 0 in the header means the
            // resolution is unspecified.
            if (!(dpi > 0))
            {
                return 0;
            }

            const double MetersPerInch = 0.0254;
            // For example, 96 dpi / 0.0254 ≈ 3779.5, which rounds to 3780 pixels per meter.
            return (int)Math.Round(dpi / MetersPerInch);
        }

        private static void SetClipboardBytes(uint formatId, byte[] data)
        {
            // SetClipboardData requires memory allocated as movable.
            IntPtr memory = GlobalAlloc(GMEM_MOVEABLE, (UIntPtr)(ulong)data.Length);
            if (memory == IntPtr.Zero)
            {
                throw new Win32Exception();
            }

            IntPtr locked = GlobalLock(memory);
            if (locked == IntPtr.Zero)
            {
                int lastError = Marshal.GetLastWin32Error();
                GlobalFree(memory);
                throw new Win32Exception(lastError);
            }
            Marshal.Copy(data, 0, locked, data.Length);
            // The block must be unlocked before the system takes ownership of it.
            GlobalUnlock(memory);

            // On success the system owns the memory, and it must not be freed here.
            if (SetClipboardData(formatId, memory) == IntPtr.Zero)
            {
                // Ownership transfers to the OS only on success; free on failure to avoid a leak.
                int lastError = Marshal.GetLastWin32Error();
                GlobalFree(memory);
                throw new Win32Exception(lastError);
            }
        }

        /// <summary>
        /// Matches the Win32 MSG layout, where pt is split into two ints. It is only needed as an
        /// output buffer for PeekMessage.
        /// </summary>
        private struct NativeMessage
        {
            public IntPtr Hwnd;
            public uint Message;
            public IntPtr WParam;
            public IntPtr LParam;
            public uint Time;
            public int PointX;
            public int PointY;
        }
    }
}
