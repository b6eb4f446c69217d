using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NeatView.ViewModels
{
    /// <summary>
    /// A settings dialog: its Items are the tabs (settings pages, and parent pages grouping
    /// more pages). The view holds a TabControl over Items (reached through Dialog.TabControl).
    /// </summary>
    public class SettingsPageViewModel : DialogViewModel
    {
        private ObservableCollection<DialogViewModel> _items = new ObservableCollection<DialogViewModel>();
        private Dictionary<DialogViewModel, Thickness> _marginsMap = new Dictionary<DialogViewModel, Thickness>();
        private SettingsPageParts _parts;

        public ObservableCollection<DialogViewModel> Items
        {
            get => _items;
            protected set
            {
                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// The margin of each tab header: a group (parent page) stands apart from the pages
        /// around it by a gap above it and above the page after it.
        /// </summary>
        public IReadOnlyDictionary<DialogViewModel, Thickness> MarginsMap => _marginsMap;

        /// <summary>The parts of the view the view model uses.</summary>
        public SettingsPageParts Dialog => _parts ??= new SettingsPageParts(this);

        protected void RefreshMarginsMap(IEnumerable<DialogViewModel> items)
        {
            var map = new Dictionary<DialogViewModel, Thickness>();
            DialogViewModel previous = null;
            foreach (var item in items ?? Enumerable.Empty<DialogViewModel>())
            {
                var gap = previous != null
                    && (item is ParentSettingsDialogViewModel || previous is ParentSettingsDialogViewModel);
                map[item] = gap ? new Thickness(0, 12, 0, 0) : new Thickness(0);
                previous = item;
            }

            _marginsMap = map;
            RaisePropertyChanged(nameof(MarginsMap));
        }
    }

    /// <summary>The TabControl of a settings dialog's view (the one named "TabControl", or the first).</summary>
    public sealed class SettingsPageParts
    {
        private readonly DialogViewModel _owner;

        internal SettingsPageParts(DialogViewModel owner)
        {
            _owner = owner;
        }

        public TabControl TabControl
        {
            get
            {
                if (!(_owner.Control is FrameworkElement view))
                    return null;
                return view.FindName("TabControl") as TabControl
                    ?? (view as TabControl)
                    ?? NeatView.Controls.VisualTreeExtensions.FindVisualChild<TabControl>(view);
            }
        }
    }
}
