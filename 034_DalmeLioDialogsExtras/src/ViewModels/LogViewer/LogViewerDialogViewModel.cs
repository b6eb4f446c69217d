/*
 * Backs the log viewer dialog. A LogViewerSink feeds captured log entries into Items while the
 * dialog is loaded, and stops when the dialog closes. Commands let the user empty the buffer or
 * send the latest log. Loading replaces Items with the sink's buffered entries, so reopening shows
 * the events collected while the dialog was closed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs.Extras.Views;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog.Events;

namespace DalmeLio.Dialogs.Extras.ViewModels.LogViewer
{
    public class LogViewerDialogViewModel : DialogViewModel<LogViewerDialog>
    {
        /// <summary>
        /// Injected through the constructor; it keeps buffering events whether or not the dialog is
        /// attached.
        /// </summary>
        private readonly LogViewerSink _sink;
        /// <summary>
        /// Assigned from outside through the property and must be set before SendLogCommand runs.
        /// </summary>
        private IErrorReportService _errorReportService;
        private readonly ObservableCollection<LogEntryVm> _items = new ObservableCollection<LogEntryVm>();


        public LogViewerDialogViewModel(LogViewerSink sink)
        {
            _sink = sink;
        }

        public IErrorReportService ErrorReportService
        {
            get => _errorReportService;
            set => _errorReportService = value;
        }

        public ObservableCollection<LogEntryVm> Items => _items;

        public override string Title => Loc.Get("LogViewer");
        public override object Icon => FlatIcon.Get("Bug");

        public ICommand ClearCommand => new DelegateCommand(Clear);

        public ICommand SendLogCommand => new DelegateCommand(async () =>
        {
            // IsBusy stays true across both the send and the result message, and the finally block
            // resets it even if showing the error dialog throws.
            IsBusy = true;
            try
            {
                try
                {
                    await ErrorReportService.SendLatestLog("SendLog");
                    await Dialog.subOverlay.ShowDialog(DialogsUtil.Information(Loc.Get("DialogSendErrorReportMessage")));
                }
                catch (Exception)
                {
                    await Dialog.subOverlay.ShowDialog(DialogsUtil.Error(null, "Failed to submit log.", "Submit failed."));
                }
            }
            finally
            {
                IsBusy = false;
            }
        });

        protected override Task OnLoaded()
        {
            // Clears Items, copies in the buffered entries and only then starts live inserts, so
            // no entry appears twice.
            _sink.Activate(Items);
            return base.OnLoaded();
        }
        protected override Task OnClosing(CancelEventArgs args)
        {
            // Detaching here stops Emit from posting inserts into a collection whose dialog is
            // closing.
            _sink.Deactivate();
            return base.OnClosing(args);
        }

        private void Clear()
        {
            _sink.Clear();
        }
    }
}
