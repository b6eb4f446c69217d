/*
 * Builds a command line for the DalmelioZip tool from the verbs returned by
 * CliVerbReader.ReadFromInstallDir, and shows one argument field per argument of the chosen verb.
 * Choosing a verb rebuilds the fields. Each field calls back RefreshPreview when it changes, which
 * re-raises the preview properties, clears a stale validation message and requeries the commands.
 * Copy and Run both validate the required fields first and ignore any exception. Copy uses the
 * redacted text, which holds placeholders; Run passes the real values. A colour swatch view model
 * at the end exposes a frozen brush and a command that hands the swatch to a callback.
 */
using DalmeLio.Browser.Services;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Misc;
using DalmeLio.Dialogs.Views;
using DalmeLio.Transfers.GUI.Misc;
using DalmeLio.Transfers.GUI.ViewModels;
using Microsoft.WindowsAPICodePack.Dialogs;
using NeatView.Controls;
using NeatView.Extent;
using NeatView.Misc;
using NeatView.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DalmeLio.Dialogs.ViewModels
{
	/// <summary>
	///  Assembles a CLI command line from the verbs read by <see cref="CliVerbReader"/>.
	/// </summary>
	public partial class CliCommandBuilderDialogViewModel : DialogViewModel<CliCommandBuilderDialog>
	{
		readonly object icon = FlatIcon.Get(FlatIcon.terminal);
		CliVerbInfo selectedVerb;
		readonly IReadOnlyList<CliVerbInfo> verbs;
		readonly ObservableCollection<CliArgFieldViewModel> argFields = new ObservableCollection<CliArgFieldViewModel>();
		string validationMessage;

		public CliCommandBuilderDialogViewModel()
		{
			// The verb list is copied into a read-only snapshot once, so HasVerbs and the verb
			// picker stay fixed for the dialog's lifetime.
			verbs = new System.Collections.ObjectModel.ReadOnlyCollection<CliVerbInfo>(CliVerbReader.ReadFromInstallDir().ToList());
			// This writes the field directly, skipping the setter's notifications, so
			// RebuildArgFields must be called explicitly to fill the first verb's fields.
			selectedVerb = Verbs.FirstOrDefault();
			RebuildArgFields();
		}

		public IBrowserViewModelService BrowserViewModelService { get; set; }

		public override string Title => Loc.Get(nameof(DalmeLio.Dialogs.Strings.CliCommandBuilder));

		public override object Icon => icon;

		public IReadOnlyList<CliVerbInfo> Verbs => verbs;

		public ObservableCollection<CliArgFieldViewModel> ArgFields => argFields;

		/// <summary> False when no verbs were found. </summary>
		public bool HasVerbs => Verbs.Count > 0;

		public bool ShowUnavailable => !HasVerbs;

		public CliVerbInfo SelectedVerb
		{
			get => selectedVerb;
			set
			{
				// Reassigning the same verb returns early, so fields the user has already filled
				// are not thrown away.
				if (selectedVerb == value)
					return;
				selectedVerb = value;
				RaisePropertyChanged(nameof(SelectedVerb));
				RaisePropertyChanged(() => VerbHelpText);
				// A new verb discards every entered value, because its fields are recreated.
				RebuildArgFields();
			}
		}

		public string VerbHelpText => SelectedVerb?.HelpText;

		/// <summary> The command shown live and copied to the clipboard. </summary>
		public string Preview => SelectedVerb is object ? PreviewPrefix + " " + BuildCommandLine(true) : string.Empty;

		/// <summary> Fixed prefix before the verb. </summary>
		public string PreviewPrefix => "DalmelioZip";

		/// <summary> Selected verb name. </summary>
		public string PreviewVerb => SelectedVerb?.Name ?? string.Empty;

		/// <summary> Token args: positional args first, then option args. </summary>
		public string PreviewArgs => SelectedVerb is object ? BuildArgumentsToken(true) : string.Empty;

		public bool CanBuild => HasVerbs && SelectedVerb is object;

		/// <summary>
		/// A new command object is created on each read, and its CanExecute ignores the button.
		/// </summary>
		public ICommand CopyCommand => new DelegateCommand<Button>(CopyPreview, CanCopyCommand);

		public ICommand RunCommand => new DelegateCommand(RunBuiltCommand, CanRunCommand);

            /// <summary> Shown when the user tries to build with required fields empty; null = no error. </summary>
            public string ValidationMessage
            {
                get => validationMessage;
                private set
                {
                    if (validationMessage == value)
                        return;
                    validationMessage = value;
                    RaisePropertyChanged(nameof(ValidationMessage));
                    RaisePropertyChanged(() => HasValidationMessage);
                }
            }

            public bool HasValidationMessage => !string.IsNullOrEmpty(ValidationMessage);

            bool ValidateArgumentsToBuild()
            {
                bool hasEmptyRequired = false;
                // The loop runs every field's check rather than stopping at the first failure.
                foreach (var field in ArgFields)
                {
                    if (field.ValidateRequired())
                        hasEmptyRequired = true;
                }
                ValidationMessage = hasEmptyRequired ? Loc.Get(nameof(DalmeLio.Dialogs.Strings.CliBuilderFillRequired)) : null;
                return !hasEmptyRequired;
            }

        void RebuildArgFields()
        {
            // The error message is cleared because the fields it referred to are being replaced.
            ValidationMessage = null;
            ArgFields.Clear();
            if (SelectedVerb is object)
            {
                foreach (var argInfo in SelectedVerb.Args)
                    ArgFields.Add(new CliArgFieldViewModel(argInfo, FindFileArgument, DialogPath, RefreshPreview));
            }
            RefreshPreview();
        }

		void RefreshPreview()
		{
			RaisePropertyChanged(nameof(Preview));
			RaisePropertyChanged(nameof(PreviewVerb));
			RaisePropertyChanged(nameof(PreviewArgs));

                // Clear error once the user has filled the missing field
                if (HasValidationMessage && !ArgFields.Any(f => f.ValidateRequired()))
                    ValidationMessage = null;

            // Forces WPF to re-evaluate CanExecute for Copy and Run on the UI thread.
            NeatView.Misc.GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
		}

		/// <summary>
		/// For example, verb "add" with arguments "a b" gives "add a b"; with no arguments it gives
		/// just "add".
		/// </summary>
		string BuildCommandLine(bool redactHidden)
		{
			string args = BuildArgumentsToken(redactHidden);
			if (args.Length != 0)
				return SelectedVerb.Name + " " + args;
			return SelectedVerb.Name;
		}

		string BuildArgumentsToken(bool redactHidden)
		{
			var parts = new List<string>();
			// Positional arguments go first, ordered by Index; option arguments follow in
			// collection order.
			foreach (var field in ArgFields.Where(f => !f.Arg.IsOption).OrderBy(f => f.Arg.Index))
			{
				if (string.IsNullOrWhiteSpace(field.Value))
				{
					// In redacted form an empty positional argument named "source" becomes
					// "<source>"; in the real form it is left out entirely.
					if (redactHidden) parts.Add($"<{field.Arg.Name}>");
					continue;
				}
				parts.Add(FormatCommandArg(field.Value));
			}

			// Options marked IsVerb are excluded from the argument text.
			foreach (var field in ArgFields.Where(f => f.Arg.IsOption && !f.Arg.IsVerb))
			{
				if (field.IsFlag)
				{
					// A flag is emitted only when checked, and uses its short form if one exists.
					if (field.BoolValue)
						parts.Add(FormatCommandArg(field.Arg));
				}
				else if (!string.IsNullOrWhiteSpace(field.Value))
				{
					// Value options always use the long form, e.g. "--level 5", and are omitted
					// while their value is blank.
					parts.Add("--" + field.Arg.LongName);
					parts.Add(FormatCommandArg(field.Value));
				}
			}

			// Blank parts are dropped so no doubled spaces appear.
			return string.Join(" ", parts.Where(s => !string.IsNullOrWhiteSpace(s)));
		}

		static string FormatCommandArg(CliArgInfo argInfo)
		{
			// ShortName "r" gives "-r"; with no short name, LongName "recursive" gives
			// "--recursive".
			if (!string.IsNullOrEmpty(argInfo.ShortName))
				return "-" + argInfo.ShortName;
			return "--" + argInfo.LongName;
		}

		/// <summary> Quotes when needed. </summary>
		static string FormatCommandArg(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			// Values with spaces, tabs or shell-special characters are wrapped in quotes. For
			// example, C:\x becomes "C:\x", and a"b becomes "a\"b" with the inner quote
			// backslash-escaped.
			bool needsQuotes = value.IndexOfAny(new[] { ' ', '\t', ':', '&', '<', '>', '|', '^', '(', ')', '"' }) >= 0;
			return needsQuotes ? "\"" + value.Replace("\"", "\\\"") + "\"" : value;
		}

		/// <summary>
		/// This is async void, so the catch block is the only guard against clipboard or icon
		/// failures.
		/// </summary>
		async void CopyPreview(Button btn)
		{
			if (!ValidateArgumentsToBuild())
				return;

			try
			{
				// Copies the redacted preview with the prefix, not the text that Run executes.
				Clipboard.SetText(Preview);
				await ButtonExtensions.TemporarilyChangeIconAsync(btn, FlatIcon.check);
			}
			catch { }
		}

		void RunBuiltCommand()
		{
			if (!ValidateArgumentsToBuild())
				return;

			try
			{
				// The working directory is that of the entry assembly's file, falling back to the
				// current directory if no directory is found.
				string workingDirectory = GetExecutableDirectory();
				// With UseShellExecute, the shell resolves the bare prefix name, and the
				// unredacted argument text is passed to it.
				Process.Start(new ProcessStartInfo(PreviewPrefix, BuildCommandLine(false))
				{
					WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory,
					UseShellExecute = true
				});
			}
			catch
			{
			}
		}

			static string BuildReferenceForCliArgument(DalmeLio.Core.Base.AccountBase account, DalmeLio.Core.Models.FileEntryBase item, bool preferItemId)
			{
				if (!preferItemId && DalmeLio.Core.Base.ApiProvider.GetApi(account).SupportsItemIdReference && !string.IsNullOrEmpty(item.ID))
					return DalmeLio.Dialogs.Misc.CliReferenceSlug.BuildIdReference(account, item.ID);
				return DalmeLio.Dialogs.Misc.CliReferenceSlug.BuildReference(account, item.FullName);
			}

		/// <summary>
		/// Opens a folder picker when the argument kind is LocalFolder, otherwise a file picker.
		/// The field's Value is set only on OK, so Cancel keeps the old value.
		/// </summary>
		void DialogPath(CliArgFieldViewModel fieldArgument)
		{
			try
			{
				using (var dialog = new CommonOpenFileDialog
				{
					IsFolderPicker = fieldArgument.Arg.Kind == CliArgKind.LocalFolder,
					Title = Loc.Get(nameof(DalmeLio.Dialogs.Strings.SelectFile)),
					EnsurePathExists = true
				})
				{
					if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
						fieldArgument.Value = dialog.FileName;
				}
			}
			catch { }
		}

		static string GetExecutableDirectory()
		{
			// GetEntryAssembly can return null under some hosts, so the executing assembly is used
			// instead.
			string assemblyLocation = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
			return Path.GetDirectoryName(assemblyLocation);
		}

		bool CanCopyCommand(Button button) => CanBuild;

		bool CanRunCommand() => CanBuild;
	}

	/// <summary>
	///  A selectable color swatch; selecting it invokes the onSelected callback.
	/// </summary>
	public class ColorSwatchViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		bool isSelected;
		readonly Action<ColorSwatchViewModel> onSelected;

		public ColorSwatchViewModel(System.Windows.Media.Color color, string name, Action<ColorSwatchViewModel> onSelected)
		{
			Color = color;
			Name = name;
			this.onSelected = onSelected;
			// Freezing makes the brush immutable and shareable across threads, and it cannot be
			// changed after this point.
			var brush = new System.Windows.Media.SolidColorBrush(color);
			brush.Freeze();
			Brush = brush;
			// The command passes the swatch itself to the callback. It never sets IsSelected, so
			// the callback must update the selection.
			SelectCommand = new NeatView.Misc.DelegateCommand(() => onSelected(this));
		}

		public System.Windows.Media.Color Color { get; }
		public string Name { get; }
		public System.Windows.Media.Brush Brush { get; }
		public System.Windows.Input.ICommand SelectCommand { get; }

		public bool IsSelected
		{
			get => isSelected;
			set
			{
				// Setting the same value again raises no notification.
				if (isSelected == value)
					return;
				isSelected = value;
				RaisePropertyChanged(nameof(IsSelected));
			}
		}
	}
}
