/*
 * Keeps the last 500 log events as display entries, newest first, and mirrors new ones into a
 * bound collection while one is attached. Emit may run on any thread, so the buffer and the
 * attached target share one lock. Inserts into the bound collection are posted to the WPF
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Serilog.Core;
using Serilog.Events;

namespace DalmeLio.Dialogs.Extras.ViewModels.LogViewer
{
    public class LogViewerSink : ILogEventSink
    {
        private readonly object _gate = new object();
        private readonly LinkedList<LogEntryVm> _entries = new LinkedList<LogEntryVm>();
        private ObservableCollection<LogEntryVm> _target;

        public void Activate(ObservableCollection<LogEntryVm> target)
        {
            lock (_gate)
            {
                target.Clear();
                foreach (LogEntryVm e in _entries)
                    target.Add(e);
                _target = target;
            }
        }

        public void Deactivate()
        {
            lock (_gate)
                _target = null;
        }

        public void Clear()
        {
            lock (_gate)
            {
                _entries.Clear();
                // Empties the attached collection too, so the view clears at once instead of
                // waiting for the next Activate.
                _target?.Clear();
            }
        }

        public void Emit(LogEvent logEvent)
        {
            Exception exception = logEvent.Exception;
            // Time comes out like 14:03:07.250, and Detail like "InvalidOperationException:
            // message", with the full exception text kept separately.
            LogEntryVm entry = new LogEntryVm
            {
                Time = logEvent.Timestamp.ToString("HH:mm:ss.fff"),
                Level = logEvent.Level.ToString(),
                Message = logEvent.RenderMessage(),
                Detail = exception != null ? exception.GetType().Name + ": " + exception.Message : null,
                DetailFull = exception != null ? exception.ToString() : null
            };

            ObservableCollection<LogEntryVm> target = null;
            lock (_gate)
            {
                _entries.AddFirst(entry);
                // A 501st event goes in at the front, the count becomes 501, and the oldest entry
                // at the end is dropped to bring it back to 500.
                while (_entries.Count > 500)
                    _entries.RemoveLast();
                target = _target;
            }

            if (target == null)
                return;

            // Inserting at index 0 matches the buffer's newest-first order.
            Application.Current?.Dispatcher.BeginInvoke(new System.Action(() => target.Insert(0, entry)));
        }
    }
}
