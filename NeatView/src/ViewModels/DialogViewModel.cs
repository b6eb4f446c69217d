using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    /// <summary>
    /// Base of every dialog shown by a SubDialogOverlay (or a window hosting one).
    ///
    /// How a dialog is shown (the overlay's side):
    /// 1. <see cref="CreateControl"/> makes the view: the type from <see cref="DialogControl"/>
    ///    (DialogViewModel&lt;T&gt;: T; otherwise the view named after the view model, see
    ///    <see cref="FindViewType"/>), built through a constructor taking this view model or
    ///    the parameterless one; DataContext is this view model. Without a view type it is a
    ///    ContentControl showing the view model (through a DataTemplate for its type).
    /// 2. When the view is loaded the overlay calls <see cref="Load"/> (OnLoaded the first time,
    ///    OnReLoaded after that).
    /// 3. The overlay awaits <see cref="WaitForClose"/> and removes the view afterwards.
    /// 4. <see cref="CloseDialog(bool)"/> (or the Esc command) asks OnClosing, sets DialogResult
    ///    and completes the task, so the awaiting caller reads the result.
    /// None of this touches WPF except CreateControl.
    /// </summary>
    public class DialogViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        private TaskCompletionSource<bool> _closeSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<bool> _loadedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        private bool _isBusy;
        private bool _isLoaded;
        private bool _isClosing;
        private bool _dialogResult;
        private bool _preventClose;
        private DelegateCommand _closeCommand;

        /// <summary>Title shown in the dialog's header.</summary>
        public virtual string Title => null;

        /// <summary>Icon shown beside the title (a FlatIcon, an ImageSource or null).</summary>
        public virtual object Icon => null;

        /// <summary>Type of the view that shows this view model.</summary>
        public virtual Type DialogControl => FindViewType(GetType());

        /// <summary>The in-browser layer the dialog is shown on, when it is shown inside a browser.</summary>
        public SubDialogOverlayWithPanes OverlayWithPanes { get; set; }

        /// <summary>The view, once <see cref="CreateControl"/> has made it.</summary>
        public object Control { get; private set; }

        /// <summary>True once the dialog was closed with a positive result.</summary>
        public bool DialogResult
        {
            get => _dialogResult;
            set
            {
                _dialogResult = value;
                RaisePropertyChanged(nameof(DialogResult));
            }
        }

        /// <summary>True while the dialog runs a long operation; the view shows its busy state.</summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public bool IsLoaded => _isLoaded;

        public bool IsClosed => _closeSource.Task.IsCompleted;

        /// <summary>True from the first load until the dialog is closed.</summary>
        public bool IsDialogOpen => _isLoaded && !IsClosed;

        /// <summary>
        /// While set, the user can't close the dialog (Esc, close button); closing from code
        /// still works.
        /// </summary>
        public bool PreventClose
        {
            get => _preventClose;
            set
            {
                if (_preventClose == value)
                    return;
                _preventClose = value;
                RaisePropertyChanged(nameof(PreventClose));
                _closeCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>Raised when the dialog has closed; the argument is the result.</summary>
        public event EventHandler Closed;

        /// <summary>Closes the dialog with false (the Esc key and the close button).</summary>
        public ICommand CloseCommand => _closeCommand ??= new DelegateCommand(() => _ = CloseDialog(false), () => !PreventClose);

        /// <summary>Command the Esc key runs; by default closes the dialog with false.</summary>
        protected internal virtual ICommand EscCommand => CloseCommand;

        /// <summary>Command the Enter key runs; none by default.</summary>
        protected internal virtual ICommand EnterCommand => null;

        /// <summary>Whether this dialog takes the keyboard (Esc/Enter) while shown.</summary>
        protected internal virtual bool IsFocused() => true;

        /// <summary>Called by the host when the view has loaded (OnLoaded once, then OnReLoaded).</summary>
        public async Task Load()
        {
            if (!_isLoaded)
            {
                _isLoaded = true;
                RaisePropertyChanged(nameof(IsDialogOpen));
                try
                {
                    await OnLoaded();
                }
                finally
                {
                    _loadedSource.TrySetResult(true);
                }
            }
            else
            {
                await OnReLoaded();
            }
        }

        /// <summary>Completes once the first OnLoaded has run.</summary>
        public Task WaitUntilLoaded() => _loadedSource.Task;

        protected virtual Task OnLoaded() => Task.CompletedTask;

        protected virtual Task OnReLoaded() => Task.CompletedTask;

        /// <summary>Runs before the dialog closes; setting Cancel keeps it open.</summary>
        protected virtual Task OnClosing(CancelEventArgs args) => Task.CompletedTask;

        /// <summary>
        /// Closes the dialog with the result. OnClosing may cancel; returns true when closed.
        /// A dialog already closed (or closing) returns false.
        /// </summary>
        public async Task<bool> CloseDialog(bool result = false)
        {
            if (IsClosed || _isClosing)
                return false;

            _isClosing = true;
            try
            {
                var args = new CancelEventArgs();
                await OnClosing(args);
                if (args.Cancel)
                    return false;
            }
            finally
            {
                _isClosing = false;
            }

            Complete(result);
            return true;
        }

        /// <summary>Closes the dialog from code with the result (OnClosing may still cancel).</summary>
        public Task<bool> Close(bool result = false) => CloseDialog(result);

        /// <summary>Closes without asking OnClosing (the host is going away).</summary>
        public void ForceClose(bool result = false)
        {
            if (IsClosed)
                return;
            Complete(result);
        }

        private void Complete(bool result)
        {
            DialogResult = result;
            if (_closeSource.TrySetResult(result))
            {
                RaisePropertyChanged(nameof(IsDialogOpen));
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Completes with DialogResult when the dialog closes.</summary>
        public Task<bool> WaitForClose() => _closeSource.Task;

        /// <summary>
        /// Makes a dialog that was shown and closed ready to be shown again (a page shown twice).
        /// A dialog closed before it was ever shown stays closed, so showing it returns at once.
        /// </summary>
        public void Reset()
        {
            if (IsClosed && _isLoaded)
                _closeSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>Makes a closed dialog ready to be shown again, also one never loaded (a wizard page).</summary>
        internal void Reopen()
        {
            if (IsClosed)
                _closeSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>The overlay of the application's main window.</summary>
        protected SubDialogOverlay GetRootDialog() => GuiUtils.GetRootDialog(Application.Current);

        #region Errors (INotifyDataErrorInfo)

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>True while any property has an error.</summary>
        public bool HasErrors => _errors.Count > 0;

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values.SelectMany(x => x).ToList();
            return _errors.TryGetValue(propertyName, out var list) ? list.ToList() : new List<string>();
        }

        /// <summary>Adds an error to the property (shown by its bound control).</summary>
        protected void AddError(string propertyName, string error)
        {
            propertyName ??= string.Empty;
            if (!_errors.TryGetValue(propertyName, out var list))
                _errors[propertyName] = list = new List<string>();
            if (list.Contains(error))
                return;
            list.Add(error);
            OnErrorsChanged(propertyName);
        }

        /// <summary>Removes the errors of the property.</summary>
        protected void ClearErrors(string propertyName)
        {
            if (_errors.Remove(propertyName ?? string.Empty))
                OnErrorsChanged(propertyName);
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            RaisePropertyChanged(nameof(HasErrors));
        }

        #endregion

        /// <summary>Creates the view (see the class comment). Touches WPF.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FrameworkElement CreateControl()
        {
            var type = DialogControl;
            if (type == null)
            {
                // No view type: the view model is shown through the DataTemplate for its type.
                var presenter = new System.Windows.Controls.ContentControl
                {
                    Content = this,
                    DataContext = this,
                    Focusable = false,
                };
                Control = presenter;
                return presenter;
            }

            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(c =>
                {
                    var p = c.GetParameters();
                    return p.Length == 1 && p[0].ParameterType.IsInstanceOfType(this);
                });

            var control = ctor != null
                ? (FrameworkElement)ctor.Invoke(new object[] { this })
                : (FrameworkElement)Activator.CreateInstance(type, true);

            if (control.DataContext == null)
                control.DataContext = this;

            Control = control;
            return control;
        }

        /// <summary>
        /// The view named after a view model: "XViewModel"/"XVm"/"XViewModelBase" -> "X" (or
        /// "XView"), looked for in the view model's namespace with ".ViewModels" read as ".Views",
        /// then in any namespace of the view model's assembly and of NeatView. Base view models
        /// are tried in turn.
        /// </summary>
        public static Type FindViewType(Type viewModelType)
        {
            for (var t = viewModelType; t != null && t != typeof(DialogViewModel); t = t.BaseType)
            {
                var view = FindViewTypeFor(t);
                if (view != null)
                    return view;
            }

            return null;
        }

        private static Type FindViewTypeFor(Type vmType)
        {
            var name = vmType.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);

            string baseName = null;
            foreach (var suffix in new[] { "ViewModel", "Vm", "VM" })
            {
                if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                {
                    baseName = name.Substring(0, name.Length - suffix.Length);
                    break;
                }
            }

            if (baseName == null)
                return null;

            var names = new[] { baseName, baseName + "View" };
            var ns = vmType.Namespace ?? string.Empty;
            var viewNs = ns.Replace(".ViewModels", ".Views");

            var assemblies = new[] { vmType.Assembly, typeof(DialogViewModel).Assembly }.Distinct().ToArray();

            foreach (var asm in assemblies)
            {
                foreach (var n in names)
                {
                    var exact = asm.GetType(viewNs + "." + n, false) ?? asm.GetType("NeatView.Views." + n, false);
                    if (exact != null && IsView(exact))
                        return exact;
                }
            }

            foreach (var asm in assemblies)
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(x => x != null).ToArray();
                }

                var match = types.FirstOrDefault(x => names.Contains(x.Name) && IsView(x));
                if (match != null)
                    return match;
            }

            return null;
        }

        // Compares by name so that no WPF type is loaded before a view is needed.
        private static bool IsView(Type type)
        {
            if (type.IsAbstract)
                return false;
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.FullName == "System.Windows.FrameworkElement")
                    return true;
            }
            return false;
        }
    }
}
