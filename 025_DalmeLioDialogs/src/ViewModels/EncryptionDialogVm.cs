using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Dialogs.Views;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Encryption;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Transfers.Encryption.Crypto;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.Transfers;
using NeatView.Controls;
using NeatView.Interfaces;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels
{
    public class EncryptionDialogVm : DialogViewModel<EncryptDialog>
    {
        #region Fields

        private readonly List<BrowserItemViewModel> _items;
        private readonly BrowserViewModel _browserVm;
        private readonly FileEntryBase _destinationFolder;
        private string? _filename;
        private readonly bool _showFilename;
        private ISettingsService? _settingsService;
        private ITransferService? _transferService;
        private readonly ObservableCollection<UiMessage> _nameWarnings = new();
        private readonly ObservableCollection<UiMessage> _confirmErrors = new();

        private static readonly string _encryptExtension = $".{DalmelioEncryptionContainer.EncryptionExtension}";

        #endregion

        #region Constructor

        public EncryptionDialogVm(List<BrowserItemViewModel> items, BrowserViewModel browserVm, FileEntryBase? destinationFolder = null)
        {
            _items = items;
            _browserVm = browserVm;
            _destinationFolder = destinationFolder;
            _showFilename = items.Count == 1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Whether the filename section should be visible.
        /// Hidden when encrypting multiple items (each gets its own name).
        /// </summary>
        public bool ShowFilename => _showFilename;

        /// <summary>
        /// Visibility of the filename section.
        /// </summary>
        public Visibility FilenameVisibility => ShowFilename ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Settings service that provides the default encryption settings.
        /// </summary>
        public ISettingsService? SettingsService
        {
            get => _settingsService;
            set => _settingsService = value;
        }

        public ITransferService? TransferService
        {
            get => _transferService;
            set => _transferService = value;
        }

        public override string Title => Loc.Get(TK.Encryption.CreateEncryptedCopy);

        public override object Icon => FlatIcon.Get(FlatIcons.Encrypted);

        /// <summary>
        /// A new command is built on each read, so its CanExecute status is not shared between
        /// reads.
        /// </summary>
        public ICommand EncryptCommand => new DelegateCommand(Encrypt, CanChoose);
        public ICommand CancelCommand => new DelegateCommand(Cancel);

        public string? Filename
        {
            get => _filename;
            set
            {
                if (value == _filename) { return; }

                _filename = value;
                RaisePropertyChanged(nameof(Filename));
                ValidateName();
                RefreshNameWarnings();
            }
        }

        /// <summary>
        /// Warnings shown to the user to inform them about important aspects of encryption, before they even create the encrypted container.
        /// </summary>
        public IEnumerable<UiMessage> Warnings => new[]
        {
            UiMessage.AsWarning(Loc.Get(TK.Encryption.WarningBeforeEncrypting))
        };

        /// <summary>
        /// Non-blocking filename warnings (e.g. missing .dalmelio_encrypted extension). Displayed as warnings; do not block Encrypt.
        /// </summary>
        public ObservableCollection<UiMessage> NameWarnings => _nameWarnings;

        /// <summary>
        /// Errors for the "confirm" step (e.g. password mismatch in later step). Displayed as errors because they block the operation at confirmation time.
        /// </summary>
        public ObservableCollection<UiMessage> ConfirmErrors => _confirmErrors;

        #endregion

        #region Private Methods

        private bool ValidateName()
        {
            if (!ShowFilename)
            {
                ClearErrors(nameof(Filename));
                // Multi-item encryption never checks the name, so this reflects only errors from
                // other properties.
                return HasErrors;
            }

            bool isInRoot = _destinationFolder == null;

            if (string.IsNullOrEmpty(Filename))
            {
                AddError(nameof(Filename), Loc.Get(TK.Encryption.NameIsRequired));
            }
            else if (isInRoot && _browserVm.Content.Items.Any(x => x.Name == Filename))
            {
                AddError(nameof(Filename), Loc.Get(TK.Encryption.RootItemAlreadyExistsWithTheSameNameChoose));
            }
            else
            {
                // No password yet: not ready to encrypt
                if (string.IsNullOrEmpty(Dialog.PasswordInput.Password))
                {
                    // Returns true without clearing the Filename error, so an earlier "required"
                    // or "already exists" error stays set until a password is entered.
                    return true;
                }

                ClearErrors(nameof(Filename));
            }
            return HasErrors;
        }

        /// <summary>
        /// Sets the non-blocking filename warnings (e.g. missing .dalmelio_encrypted extension). These do not affect whether Encrypt is enabled.
        /// </summary>
        private void RefreshNameWarnings()
        {
            NameWarnings.Clear();
            if (ShowFilename && !string.IsNullOrEmpty(Filename) && !DalmelioEncryptionContainer.IsEncrypted(Filename))
            {
                NameWarnings.Add(UiMessage.AsWarning(Loc.Get(TK.Encryption.WarningNameWithoutDalmelioExtension)));
            }
        }

        #endregion

        protected override Task OnLoaded()
        {
            // Requires SettingsService to be assigned before the dialog loads; it is dereferenced
            // without a null check.
            SettingsEncryption defaultSettings = SettingsService!.GetSettings<SettingsEncryption>();

            if (defaultSettings.HasRememberedPassword)
            {
                // Both boxes get the remembered password before the change handlers are attached,
                // so ConfirmErrors is not recomputed for this prefill.
                Dialog.PasswordInput.Password = defaultSettings.RememberedPassword ?? string.Empty;
                Dialog.ConfirmPasswordInput.Password = defaultSettings.RememberedPassword ?? string.Empty;
            }
            Dialog.PasswordInput.PasswordChanged += PasswordBoxTextChanged;
            Dialog.ConfirmPasswordInput.PasswordChanged += PasswordBoxTextChanged;

            if (ShowFilename)
            {
                // Setting Filename here runs validation and the extension warning, so it must come
                // after the password prefill for ValidateName to see a password.
                RefreshFilename();
                Dialog.NameTextBox.Focus();
                // The search finds the extension anywhere, ignoring case; an index of 0 (the name
                // is only the extension) or -1 (not found) selects the whole name instead.
                int lastDotIndex = Filename!.LastIndexOf(_encryptExtension, StringComparison.InvariantCultureIgnoreCase);

                // Select filename without extension (.dalmelio_encrypted), so user can type the new name
                Dialog.NameTextBox.Select(0, lastDotIndex > 0 ? lastDotIndex : Filename.Length);
            }
            else
            {
                Dialog.PasswordInput.Focus();
            }
            Dialog.PreviewKeyDown += KeyDownHandler;
            return base.OnLoaded();
        }

        private void RefreshFilename()
        {
            try
            {
                // First throws on an empty item list; the catch then falls back to a localized
                // default base name, still made unique against the current folder.
                BrowserItemViewModel first = _items.First();
                Filename = DalmelioEncryptionContainer.GetUniqueEncryptedName(first.Name, GetNamesInCurrentFolder());
            }
            catch (Exception)
            {
                Filename = DalmelioEncryptionContainer.GetUniqueEncryptedName(Loc.Get(TK.Encryption.EncryptionFile), GetNamesInCurrentFolder());
            }
        }

        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter goes through CanExecute so it obeys the same name and password rules as
                // the button.
                if (EncryptCommand.CanExecute(null))
                {
                    EncryptCommand.Execute(null);
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape is marked handled so the key does not also reach other handlers after the
                // dialog closes.
                e.Handled = true;
                CloseDialog(false);
            }
        }

        private void Encrypt()
        {
            // Validation runs again here because the password may have changed since the name was
            // last checked.
            var hasErrors = ValidateName();
            if (hasErrors) { return; }

            // The destination folder will be the current folder only if it wasn't specified otherwise
            FileEntryBase cf = _destinationFolder ?? _browserVm.Content.CurrentFolder.Model;
            _transferService!.StartNew(_items.Select(x => x.Model).ToList(), cf, false, _browserVm, false,
                transfer => transfer.EnableEncryption(ShowFilename ? Filename : null,
                    new EncryptionSettings { Password = Dialog.PasswordInput.Password, KdfIterations = SettingsService!.GetSettings<SettingsEncryption>().KdfIterations }));
            CloseDialog(true);
        }

        /// <summary>
        /// Can encrypt if name, pass1 (non-empty), and pass2 (matches pass1) are valid.
        /// </summary>
        private bool CanChoose()
        {
            // HasErrors covers the filename errors, including the one kept while the password is
            // empty.
            if (HasErrors) { return false; }

            string? pass1 = Dialog?.PasswordInput?.Password;
            // A password made only of whitespace never enables Encrypt.
            if (string.IsNullOrWhiteSpace(pass1)) { return false; }

            // String.Equals raises CA1309, while CA1304 discourages use of string comparisons. So simple != instead.
            if (Dialog?.ConfirmPasswordInput?.Password != pass1) { return false; }

            return true;
        }

        private void PasswordBoxTextChanged(object sender, RoutedEventArgs e)
        {
            ValidateName();
            ValidateConfirmPassword();
        }

        /// <summary>
        /// Updates ConfirmErrors: error when the two password fields differ (and pass1 is non-empty). Does not affect Encrypt.
        /// </summary>
        private void ValidateConfirmPassword()
        {
            string pass1 = Dialog?.PasswordInput?.Password ?? string.Empty;
            string pass2 = Dialog?.ConfirmPasswordInput?.Password ?? string.Empty;
            // No mismatch is reported while the confirm box is empty, so typing only the first
            // password shows no error.
            bool mismatch = pass2.Length > 0 && pass1 != pass2;
            ConfirmErrors.Clear();
            if (mismatch)
            {
                ConfirmErrors.Add(UiMessage.AsError(Loc.Get(TK.Encryption.PasswordsDoNotMatch)));
            }
        }

        private List<string> GetNamesInCurrentFolder()
        {
            return _browserVm.Content.Items.Select(x => x.Name).ToList();
        }

        private void Cancel()
        {
            // Cancel closes with true, the same result as a successful encrypt, while Escape
            // closes with false.
            CloseDialog(true);
        }
    }
}
