/*
 * Builds the wizard's view in code. A DialogPresenter bound to CurrentPage fills the space, and a
 * right-aligned row of buttons is docked below it. The row is cleared and rebuilt whenever the
 * page changes or CanCancel changes. Each rebuild reads CanGoBack, the page's Buttons, NextPage
 * and CanCancel as they are at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DalmeLio.Core.Localization;
using NeatView.Controls;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>
    /// View of <see cref="WizardViewModel"/>: the current page's view over a row of buttons: Back
    /// (while there is a page to go back to), the page's own buttons (or Next/Finish when it has
    /// none) and Cancel (while cancelling is allowed).
    /// </summary>
    public class WizardView : UserControl
    {
        private readonly WizardViewModel _wizard;
        private readonly StackPanel _buttons;

        public WizardView(WizardViewModel vm)
        {
            _wizard = vm ?? throw new ArgumentNullException(nameof(vm));
            DataContext = vm;

            _buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(16, 8, 16, 16),
            };

            var page = new DialogPresenter();
            page.SetBinding(DialogPresenter.DialogProperty, new Binding(nameof(WizardViewModel.CurrentPage)));

            // The button row is added first so it docks at the bottom, and the last child, the
            // page, fills the rest.
            var root = new DockPanel();
            DockPanel.SetDock(_buttons, Dock.Bottom);
            root.Children.Add(_buttons);
            root.Children.Add(page);
            Content = root;

            // The view model can switch pages on the thread that closed a page, so the rebuild
            // goes through the dispatcher.
            vm.CurrentPageChanged += (s, e) => Dispatcher.Invoke(RebuildButtons);
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(WizardViewModel.CanCancel))
                    Dispatcher.Invoke(RebuildButtons);
            };
            // CurrentPage is null until the wizard is loaded, so the row starts empty and is
            // filled when CurrentPageChanged fires.
            RebuildButtons();
        }

        private void RebuildButtons()
        {
            _buttons.Children.Clear();
            var page = _wizard.CurrentPage;
            if (page == null)
                return;

            if (_wizard.CanGoBack)
                _buttons.Children.Add(MakeButton(Loc.Get("Back"), _wizard.BackCommand, null));

            var own = page.Buttons;
            // A page with its own buttons replaces Next/Finish entirely. A null or empty list
            // falls back to the single default button.
            if (own != null && own.Count > 0)
            {
                foreach (var item in own)
                {
                    var button = MakeButton(item.Header, item.Command, item.CommandParameter);
                    // Each button follows its item's Visibility and IsEnabled through bindings, so
                    // the page can change them without a rebuild.
                    button.SetBinding(VisibilityProperty, new Binding(nameof(Visibility)) { Source = item });
                    button.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled)) { Source = item });
                    _buttons.Children.Add(button);
                }
            }
            else
            {
                // The label is fixed at build time. A page with a null NextPage shows Finish and
                // keeps that label until the next rebuild, even if it sets NextPage later.
                var next = MakeButton(Loc.Get(page.NextPage == null ? "Finish" : "Next"), _wizard.NextCommand, null);
                // Enter presses this button.
                next.IsDefault = true;
                _buttons.Children.Add(next);
            }

            if (_wizard.CanCancel)
                _buttons.Children.Add(MakeButton(Loc.Get("Cancel"), _wizard.CancelCommand, null));
        }

        private static Button MakeButton(object content, System.Windows.Input.ICommand command, object parameter)
        {
            return new Button
            {
                Content = content,
                Command = command,
                CommandParameter = parameter,
                MinWidth = 80,
                Margin = new Thickness(8, 0, 0, 0),
            };
        }
    }
}
