/*
 * View model for one command-line argument field. It takes its label, section header and button
 * visibility from the CliArgInfo kind, and it stores either a text value or, for flags, a boolean.
 * A missing required value is reported through INotifyDataErrorInfo. Errors stay hidden until
 * ValidateRequired first runs; after that, each Value change raises ErrorsChanged so the binding
 * re-reads GetErrors. The constructor callbacks hand picking, browsing and change notification to
 * the owning form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Dialogs.Misc;
using GalaSoft.MvvmLight;
using NeatView.Misc;

namespace DalmeLio.Dialogs.ViewModels;

public sealed class CliArgFieldViewModel : ViewModelBase, INotifyDataErrorInfo
{
    private readonly Action<CliArgFieldViewModel> onPick;
    private readonly Action<CliArgFieldViewModel> onBrowse;
    private readonly Action onChanged;
    private string value = string.Empty;
    private bool boolValue;
    private bool hasErrors;
    /// <summary>
    /// False until ValidateRequired runs, so a fresh form shows no required errors.
    /// </summary>
    private bool validated;
    private readonly CliArgInfo arg;
    private EventHandler<DataErrorsChangedEventArgs> errorsChangedHandler;

    public CliArgFieldViewModel ( CliArgInfo arg, Action<CliArgFieldViewModel> onPick, Action<CliArgFieldViewModel> onBrowse, Action onChanged )
    {
        this.arg = arg;
        this.onPick = onPick;
        this.onBrowse = onBrowse;
        this.onChanged = onChanged;
    }

    public CliArgInfo Arg => arg;

    public string Label
    {
        get
        {
            if ( Arg.IsOption )
            {
                // Example: LongName "output" and ShortName "o" give "--output, -o".
                string text = "--" + Arg.LongName;
                if ( !string.IsNullOrEmpty(Arg.ShortName) )
                    text += ", -" + Arg.ShortName;
                return text;
            }
            // Required positional arguments are marked with a trailing " *".
            return Arg.Required ? Arg.Name + " *" : Arg.Name;
        }
    }

    public string HelpText => Arg.HelpText;

    public string SectionHeader => Arg.IsOption ? Loc.Get("cli_section_options") : Loc.Get("cli_section_arguments");

    public bool IsFlag => Arg.Kind == CliArgKind.Flag;

    public bool IsValueArg => !IsFlag;

    public bool ShowPickButton => Arg.Kind == CliArgKind.StoragePath;

    public bool ShowBrowseButton => Arg.Kind == CliArgKind.LocalFile || Arg.Kind == CliArgKind.LocalFolder;

    public string Value
    {
        get => value;
        set
        {
            // The comparison runs before null is turned into empty, so setting null on an empty
            // value still raises the change events.
            if ( this.value == value )
                return;
            this.value = value ?? string.Empty;
            RaisePropertyChanged(nameof(Value));
            if ( validated )
                RaiseErrorsChanged();
            onChanged?.Invoke();
        }
    }

    public bool BoolValue
    {
        get => boolValue;
        set
        {
            if ( boolValue == value )
                return;
            boolValue = value;
            RaisePropertyChanged(nameof(BoolValue));
            onChanged?.Invoke();
        }
    }

    public ICommand PickCommand => new DelegateCommand(() => onPick?.Invoke(this));

    public ICommand BrowseCommand => new DelegateCommand(() => onBrowse?.Invoke(this));

    /// <summary>
    /// Flags are never missing, and whitespace-only text counts as missing.
    /// </summary>
    public bool IsMissingRequired => Arg.Required && !IsFlag && string.IsNullOrWhiteSpace(Value);

    /// <summary>
    /// Returns true when the field is missing a required value, not when it is valid.
    /// </summary>
    public bool ValidateRequired ()
    {
        validated = true;
        RaiseErrorsChanged();
        return IsMissingRequired;
    }

    public bool HasErrors => validated && IsMissingRequired;

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
    {
        add => errorsChangedHandler += value;
        remove => errorsChangedHandler -= value;
    }

    public IEnumerable GetErrors ( string propertyName )
    {
        // Only Value carries an error; any other property name gets an empty sequence.
        if ( propertyName == nameof(Value) && HasErrors )
            return new[] { Loc.Get("cli_required") };
        return Enumerable.Empty<string>();
    }

    private void RaiseErrorsChanged ()
    {
        errorsChangedHandler?.Invoke(this, new DataErrorsChangedEventArgs(nameof(Value)));
    }
}
