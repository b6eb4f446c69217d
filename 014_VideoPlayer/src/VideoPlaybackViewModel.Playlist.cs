using System.Linq;

sealed partial class VideoPlaybackViewModel
{
    /// <summary>
    /// The playlist is the set of files the app was opened with, in that order; the file shown
    /// first is its current item.
    /// </summary>
    void LoadPlaylist()
    {
        m_files = m_app.Files?.ToList();
        m_currentIndex = m_files?.IndexOf(File) ?? -1;
        RaisePropertyChanged(() => HasPlaylist);
    }
}
