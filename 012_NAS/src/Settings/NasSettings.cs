/*
 * Stores the NAS options; each one has a nullable backing field, so an unset value reads as its
 * default.
 */
using DalmeLio.Core.Models;

namespace NAS.Settings
{
    public class NasSettings : SettingsBase
    {
        #region Props

        private bool? _deleteToRecycleBin;
        private bool? _showHiddenFiles;

        #endregion
        #region Constructors

        public NasSettings()
        {
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// An unset value reads as true, and that default is stored on first read. The setter
        /// raises OnPropertyChanged even when the value is unchanged.
        /// </summary>
        public bool DeleteToRecycleBin
        {
            get { return _deleteToRecycleBin ?? (_deleteToRecycleBin = true).Value; }
            set
            {
                _deleteToRecycleBin = value;
                OnPropertyChanged("DeleteToRecycleBin");
            }
        }
        public bool ShowHiddenFiles
        {
            // An unset value reads as false and is stored the same way.
            get { return _showHiddenFiles ?? (_showHiddenFiles = false).Value; }
            set
            {
                _showHiddenFiles = value;
                OnPropertyChanged("ShowHiddenFiles");
            }
        }
        #endregion
    }
}
