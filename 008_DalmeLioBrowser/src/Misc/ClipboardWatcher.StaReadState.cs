using System;
using System.Linq;
using System.Windows;

namespace DalmeLio.Browser.Misc
{
    public partial class ClipboardWatcher
    {
        private sealed partial class StaReadState
        {
            /// <summary>
            /// Runs on the STA thread GetState starts: reads the file list and whether an image is
            /// on the clipboard, then completes the task GetState awaits. A clipboard that cannot
            /// be opened (another program holds it) leaves readSucceeded false.
            /// </summary>
            public void ReadClipboard()
            {
                try
                {
                    files = Clipboard.ContainsFileDropList()
                        ? Clipboard.GetFileDropList().Cast<string>().ToList()
                        : null;
                    hasImage = Clipboard.ContainsImage();
                    readSucceeded = true;
                }
                catch (Exception)
                {
                    readSucceeded = false;
                }
                finally
                {
                    completion.TrySetResult(readSucceeded);
                }
            }
        }
    }
}
