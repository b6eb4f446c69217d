/*
 * Drives the dialog that packs the selected browser items into a new zip archive in the browser's
 * current folder. When the view loads, a default name is proposed from the selection, the levels
 * come from the compression settings, and key and password-box events are hooked to this model.
 * Every filename change reruns the name checks, while password edits refresh the confirm mismatch
 * message. Compress, by button or Enter, is gated by CanCompress and hands the items to the
 * transfer service with a delegate that turns the copy into a compressed one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Dialogs.Views;
using DalmeLio.Transfers.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels;

public class CompressionDialogVm : DialogViewModel<CompressDialog>
{
	/// <summary>
	/// Selected items to archive; their models become the transfer sources, and their count picks
	/// the default name.
	/// </summary>
	private readonly List<BrowserItemViewModel> items;

	/// <summary>
	/// Browser whose current listing is used for duplicate-name checks and whose current folder
	/// receives the archive.
	/// </summary>
	private readonly BrowserViewModel browserVm;

	private string filename;

	private bool isAdvancedMode;

	private bool isPasswordProtection;

	private int compressionLevel;

	private int protectionLevel;

	/// <summary>
	/// Hides the inherited member of the same name and supplies the compression defaults read in
	/// OnLoaded.
	/// </summary>
	public new ISettingsService SettingsService { get; set; }

	public ITransferService TransferService { get; set; }

	public override string Title => Loc.Get("Archive.Title_Create");

	public override object Icon => FlatIcon.Get("mdi-folder-zip-outline");

	/// <summary>
	/// A new command is built on each read, and its CanExecute runs CanCompress.
	/// </summary>
	public ICommand CompressCommand => new DelegateCommand(OnCompress, CanCompress);

	public ICommand CancelCommand => new DelegateCommand(OnCancel);

	public string Filename
	{
		get
		{
			return filename;
		}
		set
		{
			if (value != filename)
			{
				filename = value;
				RaisePropertyChanged("Filename");
				ValidateFilename();
			}
		}
	}

	/// <summary>
	/// Returns true when compression must be blocked and false when it may go on, since OnCompress
	/// proceeds only on false. Checks run in order: empty name, exact case-sensitive clash with a
	/// name in the current listing, then a .zip ending in any case. Only the first failing check is
	/// recorded.
	/// </summary>
	private bool ValidateFilename()
	{
		if (string.IsNullOrEmpty(Filename))
		{
			AddError("Filename", Loc.Get("File.Error_EmptyName"));
		}
		else if (browserVm.Content.Items.Any(item => item.Name == Filename))
		{
			AddError("Filename", Loc.Get("File.Error_NameExists"));
		}
		else if (!Filename.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
		{
			AddError("Filename", Loc.Get("Global.Error_InvalidExtension"));
		}
		else
		{
			// The name is valid, so an earlier filename error goes; with protection on and no
			// password entered, this still returns true.
			ClearErrors("Filename");
			if (IsPasswordProtection && string.IsNullOrEmpty(base.Dialog.passwordBox.Password))
			{
				return true;
			}
		}
		return HasErrors;
	}

	public bool IsAdvancedMode
	{
		get
		{
			return isAdvancedMode;
		}
		set
		{
			if (value != isAdvancedMode)
			{
				isAdvancedMode = value;
				RaisePropertyChanged("IsAdvancedMode");
			}
		}
	}

	public bool IsPasswordProtection
	{
		get
		{
			return isPasswordProtection;
		}
		set
		{
			if (value != isPasswordProtection)
			{
				isPasswordProtection = value;
				RaisePropertyChanged("IsPasswordProtection");
				// Turning protection off drops any mismatch message at once, while turning it on
				// rechecks the boxes, which may already hold text.
				if (!isPasswordProtection)
				{
					ConfirmErrors.Clear();
				}
				else
				{
					RecomputeConfirmError();
				}
			}
		}
	}

	public ObservableCollection<UiMessage> ConfirmErrors { get; } = new ObservableCollection<UiMessage>();

	/// <summary>
	/// Always holds exactly one warning about compression time, rebuilt on each read.
	/// </summary>
	public IEnumerable<UiMessage> Warnings => new UiMessage[1] { UiMessage.AsWarning(Loc.Get("Archive.Warning_CompressionConsumeTime")) };

	public int CompressionLevel
	{
		get
		{
			return compressionLevel;
		}
		set
		{
			if (value != compressionLevel)
			{
				compressionLevel = value;
				RaisePropertyChanged("CompressionLevel");
			}
		}
	}

	public int ProtectionLevel
	{
		get
		{
			return protectionLevel;
		}
		set
		{
			if (value != protectionLevel)
			{
				protectionLevel = value;
				RaisePropertyChanged("ProtectionLevel");
			}
		}
	}

	public CompressionDialogVm(List<BrowserItemViewModel> items, BrowserViewModel browserVm)
	{
		this.items = items;
		this.browserVm = browserVm;
	}

	protected override Task OnLoaded()
	{
		// The name must be set before the select below, which marks the part before the last dot.
		// For "Photos.zip" the first 6 characters are selected, so typing replaces the name but
		// keeps the extension.
		InitializeFilename();
		base.Dialog.NameTextBox.Focus();
		base.Dialog.NameTextBox.Select(0, Filename.LastIndexOf('.'));
		base.Dialog.PreviewKeyDown += InputElement_OnPreviewKeyDown;
		// Both boxes share one handler, so an edit in either refreshes the mismatch message.
		base.Dialog.passwordBox.PasswordChanged += Item_OnPasswordChanged;
		base.Dialog.ConfirmPasswordBox.PasswordChanged += Item_OnPasswordChanged;
		// Stored levels replace the fields' zero defaults.
		SettingsCompression settings = SettingsService.GetSettings<SettingsCompression>();
		ProtectionLevel = settings.ProtectionLevel;
		CompressionLevel = settings.CompressionLevel;
		return base.OnLoaded();
	}

	private void InitializeFilename()
	{
		try
		{
			// Several items get a generic name, one folder keeps its full name, and one file drops
			// its extension, so "report.pdf" becomes "report.zip". Each candidate goes through
			// GetValidNameForNewItem against the current listing.
			if (items.Count > 1)
			{
				Filename = GetValidNameForNewItem("Archive.zip");
			}
			else if (items.Count == 1)
			{
				BrowserItemViewModel browserItemViewModel = items.First();
				if (browserItemViewModel.IsDirectory)
				{
					Filename = GetValidNameForNewItem(browserItemViewModel.Name + ".zip");
				}
				else
				{
					Filename = GetValidNameForNewItem(CommonHelper.GetFileNameWithoutExtension(browserItemViewModel.Name) + ".zip");
				}
			}
		}
		catch (Exception)
		{
			// Any failure while deriving the name falls back to the generic name.
			Filename = GetValidNameForNewItem("Archive.zip");
		}
	}

	private void InputElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
	{
		// Enter runs the same check as the button, so it does nothing while CanCompress is false.
		// Escape is marked handled and closes with a false result.
		if (e.Key == Key.Return)
		{
			if (CompressCommand.CanExecute(null))
			{
				CompressCommand.Execute(null);
			}
		}
		else if (e.Key == Key.Escape)
		{
			e.Handled = true;
			CloseDialog(false);
		}
	}

	private void OnCompress()
	{
		if (!ValidateFilename())
		{
			// The target folder is read now, before the dialog closes.
			BrowserItemViewModel currentFolder = this.browserVm.Content.CurrentFolder;
			// Levels and password are read from this model when the transfer invokes the delegate,
			// not when it is built. The password is passed only when protection is on and is null
			// otherwise.
			Action<DalmeLio.Transfers.Transfers.Transfer> enableCompression = delegate(DalmeLio.Transfers.Transfers.Transfer transfer)
			{
				DalmeLio.Core.Models.Compression.CompressionSettings settings = new DalmeLio.Core.Models.Compression.CompressionSettings
				{
					CompressionLevel = CompressionLevel,
					ProtectionLevel = ProtectionLevel,
					Password = (IsPasswordProtection ? base.Dialog.passwordBox.Password : null)
				};
				transfer.EnableCompression(Filename, settings);
			};
			// With isMove false the sources stay in place.
			TransferService.StartNew(items.Select(item => item.Model).ToList(), currentFolder.Model, isMove: false, browserVm, forceWindowed: false, enableCompression);
			CloseDialog(true);
		}
	}

	private bool CanCompress()
	{
		if (HasErrors)
		{
			return false;
		}
		if (IsPasswordProtection)
		{
			// Dialog and boxes are null-checked because this can run before the view is attached.
			// A blank or whitespace-only password blocks, and the confirm box must match exactly,
			// case included.
			string password = base.Dialog?.passwordBox?.Password;
			if (string.IsNullOrWhiteSpace(password))
			{
				return false;
			}
			if (base.Dialog?.ConfirmPasswordBox?.Password != password)
			{
				return false;
			}
		}
		return true;
	}

	private void Item_OnPasswordChanged(object sender, RoutedEventArgs e)
	{
		RecomputeConfirmError();
	}

	private void RecomputeConfirmError()
	{
		string password = base.Dialog?.passwordBox?.Password ?? string.Empty;
		string confirmPassword = base.Dialog?.ConfirmPasswordBox?.Password ?? string.Empty;
		// The mismatch shows only once the confirm box has text. With "abc" and an empty confirm
		// no message appears, but with "ab" it does.
		bool mismatch = IsPasswordProtection && confirmPassword.Length > 0 && password != confirmPassword;
		ConfirmErrors.Clear();
		if (mismatch)
		{
			ConfirmErrors.Add(UiMessage.AsError(Loc.Get("ConfirmPassword.Error_Mismatch")));
		}
	}

	private string GetValidNameForNewItem(string name)
	{
		// Passes the models of the current listing so the proposed name is checked against what is
		// already there.
		return CommonHelper.GetValidNameForNewItem(name, isFolder: false, browserVm.Content.Items.Select(item => item.Model).ToList());
	}

	private void OnCancel()
	{
		CloseDialog(true);
	}
}
