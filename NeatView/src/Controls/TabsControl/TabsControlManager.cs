using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NeatView.ViewModels;

namespace NeatView.Controls.TabsControl
{
    /// <summary>
    /// Opens dialog view models as tabs of the main window's <see cref="ChromeTabControl"/>
    /// (registered with <see cref="SetControl"/>), selects and closes them. A tab closes when its
    /// dialog closes.
    /// </summary>
    public class TabsControlManager
    {
        private static readonly Lazy<TabsControlManager> _instance = new Lazy<TabsControlManager>(() => new TabsControlManager());

        private ChromeTabControl _control;

        public static TabsControlManager Instance => _instance.Value;

        /// <summary>Raised when the user asks for a new tab (the "+" button).</summary>
        public event EventHandler NewTabClicked;

        /// <summary>The tab control the tabs go to.</summary>
        public ChromeTabControl Control => _control;

        public void SetControl(ChromeTabControl control)
        {
            if (_control == control)
                return;
            if (_control != null)
            {
                _control.NewTabClicked -= OnNewTabClicked;
                _control.TabsControlManager = null;
            }

            _control = control;
            if (_control != null)
            {
                _control.TabsControlManager = this;
                _control.NewTabClicked += OnNewTabClicked;
            }
        }

        private void OnNewTabClicked(object sender, EventArgs e) => NewTabClicked?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Opens the dialog in a new tab, placed right after its owner's tab when an owner is
        /// given (otherwise last), and selects it when <paramref name="select"/> is set.
        /// </summary>
        public void Open(DialogViewModel dialog, DialogViewModel owner = null, bool select = true)
        {
            if (dialog == null)
                throw new ArgumentNullException(nameof(dialog));
            var control = _control ?? throw new InvalidOperationException("No tab control registered (SetControl).");
            if (!control.Dispatcher.CheckAccess())
            {
                control.Dispatcher.Invoke(() => Open(dialog, owner, select));
                return;
            }

            dialog.Reset();
            var view = dialog.CreateControl();
            var tab = new ChromeTabItem
            {
                DataContext = dialog,
                Content = view,
            };
            tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(DialogViewModel.Title)));

            int index = control.Items.Count;
            var ownerTab = owner == null ? null : FindTab(owner);
            if (ownerTab != null)
                index = control.Items.IndexOf(ownerTab) + 1;
            control.Items.Insert(index, tab);

            dialog.Closed += OnDialogClosed;

            // A tab's view is loaded again each time its tab is selected again: OnLoaded the first
            // time, OnReLoaded after that.
            view.Loaded += async (s, e) =>
            {
                if (!dialog.IsClosed)
                    await dialog.Load();
            };

            if (select || control.Items.Count == 1)
                control.SelectedItem = tab;
        }

        /// <summary>Whether a tab shows a dialog of the given type.</summary>
        public bool IsOpen(Type dialogType)
        {
            return RunOnUi(() => FindTab(dialogType) != null);
        }

        /// <summary>Selects the first tab showing a dialog of the type; returns that dialog or null.</summary>
        public DialogViewModel Select(Type dialogType)
        {
            return RunOnUi(() =>
            {
                var tab = FindTab(dialogType);
                if (tab == null)
                    return null;
                _control.SelectedItem = tab;
                return tab.Dialog;
            });
        }

        /// <summary>
        /// Closes the dialog's tab: the dialog is asked to close (it may refuse); a dialog already
        /// closed just loses its tab.
        /// </summary>
        public async void Close(DialogViewModel dialog)
        {
            if (dialog == null || _control == null)
                return;
            if (dialog.IsClosed)
            {
                RemoveTab(dialog);
                return;
            }
            await dialog.CloseDialog(false);
        }

        private void OnDialogClosed(object sender, EventArgs e)
        {
            var dialog = (DialogViewModel)sender;
            dialog.Closed -= OnDialogClosed;
            RemoveTab(dialog);
        }

        private void RemoveTab(DialogViewModel dialog)
        {
            RunOnUi(() =>
            {
                var tab = FindTab(dialog);
                if (tab == null)
                    return false;
                int index = _control.Items.IndexOf(tab);
                bool wasSelected = _control.SelectedItem == tab;
                _control.Items.Remove(tab);
                tab.Content = null;
                if (wasSelected && _control.Items.Count > 0)
                    _control.SelectedIndex = Math.Min(index, _control.Items.Count - 1);
                return true;
            });
        }

        private ChromeTabItem FindTab(DialogViewModel dialog)
        {
            return _control?.Items.OfType<ChromeTabItem>().FirstOrDefault(t => ReferenceEquals(t.DataContext, dialog));
        }

        private ChromeTabItem FindTab(Type dialogType)
        {
            if (dialogType == null)
                return null;
            return _control?.Items.OfType<ChromeTabItem>().FirstOrDefault(t => dialogType.IsInstanceOfType(t.DataContext));
        }

        private T RunOnUi<T>(Func<T> func)
        {
            if (_control == null)
                return default;
            return _control.Dispatcher.CheckAccess() ? func() : _control.Dispatcher.Invoke(func);
        }
    }
}
