/*
 * Backs the rating dialog. The user types feedback, and SendCommand posts it as JSON to the
 * SubmitFeedback endpoint, shows a result message and closes the dialog. SendCommand is enabled
 * only while the dialog is not busy and Feedback is non-empty. Every IsBusy change is followed by
 * RaiseCanExecuteChanged so that the button state keeps up.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using RalroRel;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Extras.Models;
using DalmeLio.Dialogs.Extras.Views;
using GalaSoft.MvvmLight.CommandWpf;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.Extras.ViewModels
{
    public class RatingDialogViewModel : DialogViewModel<RatingDialog>
    {
        private string _feedback;

        public RatingDialogViewModel()
        {
            SendCommand = new RelayCommand(SendRatting, () => !IsBusy && !string.IsNullOrEmpty(Feedback));
        }
        
        public override string Title => Loc.Get("RateOurApp");

        public string Feedback
        {
            get => _feedback;
            set
            {
                if (value == _feedback)
                    return;
                SendCommand.RaiseCanExecuteChanged();
                _feedback = value;
                RaisePropertyChanged(nameof(Feedback));
            }
        }

        public override object Icon => FlatIcon.Get("Like");

        /// <summary>
        /// Esc closes the dialog the same way as the close command.
        /// </summary>
        protected override System.Windows.Input.ICommand EscCommand => CloseCommand;
        
        public RelayCommand SendCommand { get; }
        
        async Task SendFeedback()
        {
            FeedbackRequestModel feedback = null;

            // The model is built inside GuiUtils.Invoke, and Feedback is read there; it must be
            // filled before the JSON below is made from it.
            GuiUtils.Invoke(() =>
            {
                feedback = new FeedbackRequestModel();
                feedback.Rate = 5;
                feedback.Text = Feedback;
            }, true);

            // Posts the serialized model as the JSON body to ServiceEndpoints.BaseUrl plus the
            // SubmitFeedback path; Rate is always 5 here.
            var requestData = new HttpClient(
                ServiceEndpoints.BaseUrl + "/AnonymousRequest/SubmitFeedback",
                "POST", CommonHelper.ToJsonString(feedback),
                "application/json");

            await requestData.GetResponseAsync(true);
        }

        private async void SendRatting()
        {
            // Runs as the RelayCommand action; failures from the send and from the success message
            // are caught below.
            IsBusy = true;
            SendCommand.RaiseCanExecuteChanged();
            try
            {
                try
                {
                    await SendFeedback();
                    await Dialog.Overlay.ShowDialog(DialogsUtil.Information(Loc.Get("DialogSendFeedbackMessage")));
                    CloseDialog(true);
                }
                catch (Exception e)
                {
                    await Dialog.Overlay.ShowDialog(DialogsUtil.Error(null, "Failed to submit rating.", "Submit failed."));
                    // Failure also closes the dialog after the error message, the same as success.
                    CloseDialog(true);
                }
            }
            finally
            {
                IsBusy = false;
                SendCommand.RaiseCanExecuteChanged();
            }
        }

        protected override bool IsFocused()
        {
            return base.Dialog.IsKeyboardFocusWithin;
        }
    }
}
