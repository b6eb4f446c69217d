using System.Collections.ObjectModel;
using DalmeLio.Core.Localization;

namespace NeatView.ViewModels
{
    /// <summary>
    /// A settings tab that groups other settings pages (Items) under one title; the view shows
    /// the pages one under the other.
    /// </summary>
    public class ParentSettingsDialogViewModel : DialogViewModel
    {
        private readonly string _title;

        /// <param name="title">The tab's title (a localization key, or the text itself).</param>
        public ParentSettingsDialogViewModel(string title, ObservableCollection<DialogViewModel> items)
        {
            _title = title;
            Items = items ?? new ObservableCollection<DialogViewModel>();
        }

        public override string Title => NeatView.Misc.DialogsUtil.Localize(_title);

        public ObservableCollection<DialogViewModel> Items { get; }
    }
}
