using System.ComponentModel;

namespace NeatView.Misc
{
    /// <summary>
    /// The application's translations as NeatView reads them (set with NeatLoc.Set). A change of
    /// language is announced through PropertyChanged.
    /// </summary>
    public interface ILocalizationProvider : INotifyPropertyChanged
    {
        /// <summary>The text for key in the current language (null or the key when there is none).</summary>
        string this[string key] { get; }
    }
}
