using DalmeLio.Apps.Views;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Windows.Media;

namespace DalmeLio.Apps.ViewModels
{
    /// <summary>
    /// Dialog view model for handling unsaved changes in web-based apps.
    /// Provides file information and user choice management.
    /// </summary>
    public class UnsavedChangesDialogViewModel : DialogViewModel<UnsavedChangesDialog>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnsavedChangesDialogViewModel"/> class.
        /// </summary>
        /// <param name="app">The web app with unsaved changes.</param>
        /// <param name="lastModification">The last modification date of the edited file.</param>
        public UnsavedChangesDialogViewModel(WebApp app, DateTime? lastModification)
        {
            _app = app;
            _lastModification = lastModification;
        }

        /// <summary>
        /// Gets the name of the file with unsaved changes.
        /// </summary>
        public string? FileName => _app.File?.Name;

        /// <summary>
        /// Gets the image representing the file with unsaved changes.
        /// </summary>
        public object? FileIcon => WebAppViewModel.CreateFileIcon(_app);

        /// <summary>
        /// Gets the name of the app that has unsaved changes.
        /// </summary>
        public string AppName => _app.DisplayName;

        /// <summary>
        /// Gets the image representing the app that has unsaved changes.
        /// </summary>
        public ImageSource? AppImage => _app.GetImage();

        /// <summary>
        /// Gets the last modification date of the edited file.
        /// </summary>
        public string? LastEdited => _lastModification.HasValue ? Loc.Get("Dialog_UnsavedChanges_Edited", Utils.FormatDate(_lastModification)) : null;

        /// <summary>
        /// Gets the choice made by the user, <see cref="Choice"/>.
        /// </summary>
        public Choice Result { get; private set; }

        #region Commands

        /// <summary>
        /// Each access builds a new command object; all three route to the same handler with a
        /// fixed choice.
        /// </summary>
        public System.Windows.Input.ICommand SaveCommand => new DelegateCommand(delegate() { CommandHandler(Choice.Save); }, null);
        public System.Windows.Input.ICommand DiscardCommand => new DelegateCommand(delegate() { CommandHandler(Choice.Discard); }, null);
        public System.Windows.Input.ICommand CancelCommand => new DelegateCommand(delegate() { CommandHandler(Choice.Cancel); }, null);

        /// <summary>
        /// Handles the user's choice and closes the dialog.
        /// </summary>
        /// <param name="choice">The user's choice.</param>
        private void CommandHandler(Choice choice)
        {
            // Result is set before closing so that code reacting to the close reads the chosen
            // value.
            Result = choice;
            // Save and Discard close with a positive result, only Cancel closes with a negative
            // one.
            CloseDialog(choice != Choice.Cancel);
        }

        #endregion

        #region Fields

        /// <summary>
        /// The web app with unsaved changes.
        /// </summary>
        private readonly WebApp _app;

        /// <summary>
        /// The last modification date of the edited file.
        /// </summary>
        private readonly DateTime? _lastModification;

        #endregion

        /// <summary>
        /// Represents the user's choice in the unsaved changes dialog.
        /// </summary>
        public enum Choice
        {
            /// <summary>
            /// Cancel is the zero value, so Result reads as Cancel until a command has run.
            /// </summary>
            Cancel = 0,
            Save,
            Discard
        }
    }
}
