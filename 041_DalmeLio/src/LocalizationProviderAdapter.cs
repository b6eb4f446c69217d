/*
 * Exposes a localization service through the ILocalizationProvider interface. It forwards key
 * lookups and re-raises the service's change notifications.
 */
using System.ComponentModel;
using NeatView.Misc;
using DalmeLio.Core.Localization;

internal sealed class LocalizationProviderAdapter :
    ILocalizationProvider,
    INotifyPropertyChanged
{
    private readonly ILocalizationService localizationService;

    /// <summary>
    /// The service must also implement INotifyPropertyChanged, or the cast in the constructor
    /// throws.
    /// </summary>
    public LocalizationProviderAdapter(ILocalizationService localizationService)
    {
        this.localizationService = localizationService;

        ((INotifyPropertyChanged) this.localizationService).PropertyChanged += this.OnSourcePropertyChanged;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string this[string key] => this.localizationService[key];

    private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The adapter becomes the sender and the same arguments are passed on, so listeners on the
        // adapter see every change the service reports.
        this.PropertyChanged?.Invoke(this, e);
    }
}
