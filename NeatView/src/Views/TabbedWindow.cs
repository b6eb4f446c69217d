using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.ViewModels;

namespace NeatView.Views
{
    /// <summary>
    /// The main window: the <see cref="MainMenu"/> button and the <see cref="TabControl"/> (one
    /// tab per open dialog), with the window-wide <see cref="SubDialogOverlay"/>,
    /// <see cref="PopupOverlay"/> and <see cref="DialogsControl"/> on top. <see cref="Init"/>
    /// hands the window to its <see cref="TabbedWindowViewModel"/>.
    /// </summary>
    public class TabbedWindow : CustomChromeWindow
    {
        public TabbedWindow()
        {
            MainMenu = new MainMenu { HorizontalAlignment = HorizontalAlignment.Left };
            TabControl = new ChromeTabControl();
            SubDialogOverlay = new SubDialogOverlay();
            PopupOverlay = new PopupOverlay();
            DialogsControl = new DialogsControl();

            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(MainMenu, 0);
            Grid.SetRow(TabControl, 1);
            root.Children.Add(MainMenu);
            root.Children.Add(TabControl);
            root.Children.Add(PopupOverlay);
            root.Children.Add(SubDialogOverlay);
            root.Children.Add(DialogsControl);
            Content = root;

            MainMenu.SetBinding(MainMenu.ItemsSourceProperty, new Binding(nameof(TabbedWindowViewModel.MainMenuItems)));
        }

        /// <summary>The menu button; its items are the view model's MainMenuItems.</summary>
        public MainMenu MainMenu { get; }

        /// <summary>The tabs (registered with TabsControlManager by the view model).</summary>
        public ChromeTabControl TabControl { get; }

        /// <summary>Overlay for dialogs over the whole window.</summary>
        public SubDialogOverlay SubDialogOverlay { get; }

        /// <summary>Layer of the chrome popups (PopupService).</summary>
        public PopupOverlay PopupOverlay { get; }

        /// <summary>Layer for overlays made on demand (SubDialogOverlay.GetDialogsOverlay).</summary>
        public DialogsControl DialogsControl { get; }

        /// <summary>Shows the view model in this window; call before Show.</summary>
        public void Init(TabbedWindowViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.Attach(this);
        }
    }
}
