using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;

namespace DalmeLio.Browser.Misc
{
    public partial class ClipboardWatcher
    {
        #region Class private variables

        private List<string> lastState;

        private readonly object locker = new object();

        #endregion Class private variables

        #region Class constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ClipboardWatcher()
        {
            // The polling loop is started and never awaited or stopped, so it runs for the life of
            // the process.
            Task.Run(Run);
        }

        #endregion Class constructor

        #region Class helper methods

        private async Task Run()
        {
            // Polls about once a second. Any exception is swallowed so that polling never stops.
            while (true)
            {
                try
                {
                    await GetState();
                    await Task.Delay(1000);
                }
                catch (Exception)
                {
                    await Task.Delay(1000);
                }
            }
        }

        /// <summary>
        /// Helper method to check for the changes in the clipboard
        /// </summary>
        /// <returns></returns>
        private async Task GetState()
        {
            StaReadState readState = new StaReadState
            {
                files = null,
                readSucceeded = false,
                hasImage = false,
                completion = new TaskCompletionSource<bool>()
            };
            // A new thread is started on every poll. It is a background thread so a stuck
            // clipboard read cannot keep the process alive.
            var thread = new Thread(readState.ReadClipboard) // We need to do this in an STA thread, otherwise we can't get clipboard content.
            {
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            try
            {
                // A faulted or cancelled read counts as a failed read. It is then handled like an
                // empty clipboard.
                await readState.completion.Task;
            }
            catch
            {
                readState.readSucceeded = false;
            }

            // A failed read clears lastState just as an empty file list does. OnChange(null) then
            // fires once per transition.
            if (readState.readSucceeded && readState.files?.Count > 0)
            {
                lock (locker)
                {
                    // The comparison depends on order, so the same files in a different order
                    // count as a change.
                    if (!AreEqual(lastState, readState.files))
                    {
                        lastState = new List<string>(readState.files);
                        // Copies are passed so later changes by the receiver cannot alter
                        // lastState.
                        OnChange(new List<string>(readState.files));
                    }
                }
            }
            else
            {
                lock (locker)
                {
                    if (lastState != null)
                    {
                        lastState = null;
                        OnChange(null);
                    }
                }
            }

            // Set outside the lock on every poll, including after a failed read, which reports
            // false.
            CopyPasteManager.Instance.HasClipboardImage = readState.hasImage;
        }

        /// <summary>
        /// Helper method to check if two lists are equal
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns></returns>
        private static bool AreEqual(List<string> list1, List<string> list2)
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }
            else if (list1 == null || list2 == null)
            {
                return false;
            }
            // Comparing counts first avoids walking the lists when their lengths differ.
            if (list1.Count != list2.Count)
            {
                return false;
            }
            return list1.SequenceEqual(list2);
        }

        /// <summary>
        /// Helper method to make the pasting functionality
        /// </summary>
        /// <param name="newValue"></param>
        private void OnChange(List<string> newValue)
        {
            // The else branch in GetState calls this with null (the clipboard holds no files), which
            // clears the paste list. Lists containing a path found in App.RuningApplications, or a
            // drop key that this program put on the clipboard itself, are ignored.
            if (newValue != null && newValue.Any(x => App.RuningApplications.Any(y => y == x) || WinExplorerTransfer.Instance.IsRegisteredDrop(x)))
            {
                return;
            }

            CopyPasteManager.Instance.AddObjects(newValue);
        }

        #endregion Class helper methods

        // State shared with the STA thread that reads the clipboard.
        private sealed partial class StaReadState
        {
            public List<string> files;
            public bool readSucceeded;
            public bool hasImage;
            public TaskCompletionSource<bool> completion;
        }
    }
}
