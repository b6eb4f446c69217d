/*
 * Lets the user pick notification categories from a fixed list of three items, pre-selecting those
 * named by the caller. After the dialog closes the caller reads GetSelectedNames; Ok closes with
 * true and Cancel with false, and selections made before Cancel stay on the items, so only the
 * close result tells whether to use them.
 */
using DalmeLio.Core.Localization;
using NeatView.Misc;
using NeatView.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Views;

namespace DalmeLio.ViewModels.Settings.Dialogs.EditNotifications
{
    internal sealed class EditNotificationsDialogViewModel : DialogViewModel<EditNotificationsDialog>
    {
        public EditNotificationsDialogViewModel(List<string> selectedNotifications)
        {
            RefreshItems(selectedNotifications);
        }

        public override string Title => "DALMELIO.I1llIlil111I";

        List<MenuItemViewModel> _items;

        public List<MenuItemViewModel> Items
        {
            get => _items;
            set => _items = value;
        }

        public ICommand CancelCommand => new DelegateCommand(Cancel);
        public ICommand OkCommand => new DelegateCommand(Ok);

        void RefreshItems(List<string> selectedNotifications)
        {
            _items = new List<MenuItemViewModel>
    {
        new MenuItemViewModel("Product Updates", "product_updates"),
        new MenuItemViewModel("Relevant Products that Might Interest You", "recommendations"),
        new MenuItemViewModel("New Special Releases and Offers", "special_offers")
    };
            // A null list counts as empty; names outside the fixed list are ignored, and
            // duplicates just select the same item again.
            foreach (var item in (selectedNotifications ?? new List<string>()))
            {
                var found = _items.FirstOrDefault(ni => ni.name == item);
                if (found != null)
                    found.IsSelected = true;
            }
        }

        void Ok()
        {
            base.CloseDialog(true);
        }

        /// <summary>
        /// Names come back in the fixed list's order: selecting special_offers and then
        /// product_updates yields product_updates, special_offers.
        /// </summary>
        public List<string> GetSelectedNames() => _items.Where(item => item.IsSelected).Select(item => item.name).ToList();

        void Cancel()
        {
            base.CloseDialog(false);
        }
    }
}
