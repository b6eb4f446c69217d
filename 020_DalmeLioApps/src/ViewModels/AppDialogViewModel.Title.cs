namespace DalmeLio.Apps.ViewModels;

public abstract partial class AppDialogViewModel
{
	/// <summary>
	/// Joins a shortened file name to its extension in a dialog title, e.g. "a-very-long-name….txt".
	/// </summary>
	protected const string ProgressTitleSeparator = "…";
}
