namespace DalmeLio.Dialogs.ViewModels
{
	/// <summary>
	/// A page of the settings dialog; the dialog tells the selected page when the settings were
	/// reloaded.
	/// </summary>
	public interface ISettingsPage
	{
		void RaiseReloaded();
	}
}
