/*
 * Wraps one RecentFileItem for display, reading each value from the current model on every access,
 * so later reads reflect what Update sets. RecentFilesGrouping uses DateAddedStr, the long-date
 * text, as the group key.
 */
using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Models.Misc;
using DalmeLio.Models.RecentFiles;
using GalaSoft.MvvmLight;

namespace DalmeLio.Dialogs.ViewModels.RecentFiles {
    public class RecentFilesItemViewModel : ViewModelBase {
        private RecentFileItem m_Model;

        public RecentFilesItemViewModel(RecentFileItem model)
        {
            m_Model = model;
        }

        public string Id => m_Model.Id;

        public DateTime DateAdded => m_Model.Added;

        public string DateAddedStr => Utils.FormatLongDate(m_Model.Added);

        public FileEntryBase ParentFolder => m_Model.ParentFolder;

        public FileEntryBase File => m_Model.File;

        public FileOpenAppInfo App => m_Model.App;
        
        public RecentFileItem Model => m_Model;

        /// <summary>
        /// A new button view model is created on each read.
        /// </summary>
        public ItemButtonViewModel TargetFolderButtonViewModel => new ItemButtonViewModel(ParentFolder, null).BuildUp();

        public void Update(RecentFileItem model)
        {
            m_Model = model;
        }
    }
}
