namespace DalmeLio.Dialogs.ViewModels;

public partial class ScreenRecordingPageViewModel
{
    /// <summary>
    /// Closes this page before the recorder starts again, so the new recording does not show it.
    /// </summary>
    private void PrepareRecordAgain()
    {
        _ = CloseDialog(false);
    }
}
