using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace NeatView.Misc
{
    /// <summary>
    /// ICommand over a delegate. CanExecuteChanged is raised by RaiseCanExecuteChanged; when WPF
    /// is running, handlers also hear WPF's requery (CommandManager.RequerySuggested), so a
    /// CanExecute that reads other state is asked again after input. No WPF type is touched
    /// while WPF is not loaded.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private readonly CommandEvents _events = new CommandEvents();

        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public static DelegateCommand Create(Action execute, Func<bool> canExecute = null)
        {
            return new DelegateCommand(execute, canExecute);
        }

        public event EventHandler CanExecuteChanged
        {
            add => _events.Add(value);
            remove => _events.Remove(value);
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }

        public void RaiseCanExecuteChanged() => _events.Raise(this);
    }

    /// <summary>
    /// ICommand over a delegate taking the command parameter as T (null or a value of another
    /// type becomes default(T) unless it converts).
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly CommandEvents _events = new CommandEvents();

        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public static DelegateCommand<T> Create(Action<T> execute, Func<T, bool> canExecute = null)
        {
            return new DelegateCommand<T>(execute, canExecute);
        }

        public event EventHandler CanExecuteChanged
        {
            add => _events.Add(value);
            remove => _events.Remove(value);
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        public void Execute(object parameter)
        {
            var value = Cast(parameter);
            if (_canExecute == null || _canExecute(value))
                _execute(value);
        }

        public void RaiseCanExecuteChanged() => _events.Raise(this);

        private static T Cast(object parameter)
        {
            if (parameter is T t)
                return t;
            if (parameter == null)
                return default;

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type.IsEnum)
                    return (T)(parameter is string s ? System.Enum.Parse(type, s, true) : System.Enum.ToObject(type, parameter));
                if (parameter is IConvertible)
                    return (T)Convert.ChangeType(parameter, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
            {
            }

            return default;
        }
    }

    /// <summary>
    /// The CanExecuteChanged handlers of a command: kept here, and also handed to WPF's
    /// CommandManager.RequerySuggested when WPF is loaded in the process.
    /// </summary>
    internal sealed class CommandEvents
    {
        private EventHandler _handlers;

        public void Add(EventHandler handler)
        {
            _handlers += handler;
            if (handler != null && WpfLoaded)
                WpfRequery.Add(handler);
        }

        public void Remove(EventHandler handler)
        {
            _handlers -= handler;
            if (handler != null && WpfLoaded)
                WpfRequery.Remove(handler);
        }

        public void Raise(object sender) => _handlers?.Invoke(sender, EventArgs.Empty);

        private static bool WpfLoaded => GuiUtils.WpfPresent;
    }

    // Kept apart so that CommandManager is only resolved when WPF is there.
    internal static class WpfRequery
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Add(EventHandler handler) => CommandManager.RequerySuggested += handler;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Remove(EventHandler handler) => CommandManager.RequerySuggested -= handler;
    }
}
