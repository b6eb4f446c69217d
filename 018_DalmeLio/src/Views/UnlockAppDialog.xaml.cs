using System.Windows.Controls;
using System.Windows.Threading;

namespace Views;

/// <summary>
/// The view of UnlockAppDialogViewModel: the app-lock password box (PasswordInput), the error
/// messages, and the forgotten-password reset confirmation.
/// </summary>
internal sealed partial class UnlockAppDialog : UserControl
{
    public UnlockAppDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Moves the keyboard focus to the password box once the dispatcher has finished the pending layout
    /// (the window that just got activated would otherwise keep it).
    /// </summary>
    public void QueueFocus()
    {
        Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() => PasswordInput.Focus()));
    }
}
