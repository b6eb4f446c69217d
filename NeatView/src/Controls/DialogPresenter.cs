using System.Windows;
using System.Windows.Controls;
using NeatView.ViewModels;

namespace NeatView.Controls
{
    /// <summary>
    /// Shows a dialog view model's view inside another view (the dialog of a titled frame, a
    /// wizard's page, a settings tab). The view is made once (CreateControl) and reused when the
    /// same dialog comes back; each time it is loaded the dialog's Load runs (OnLoaded, then
    /// OnReLoaded).
    /// </summary>
    public class DialogPresenter : ContentControl
    {
        public static readonly DependencyProperty DialogProperty =
            DependencyProperty.Register(nameof(Dialog), typeof(DialogViewModel), typeof(DialogPresenter), new PropertyMetadata(null, OnDialogChanged));

        public DialogPresenter()
        {
            Focusable = false;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        public DialogViewModel Dialog
        {
            get => (DialogViewModel)GetValue(DialogProperty);
            set => SetValue(DialogProperty, value);
        }

        private static void OnDialogChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialogPresenter)d).Present(e.NewValue as DialogViewModel);
        }

        private void Present(DialogViewModel dialog)
        {
            if (Content is FrameworkElement oldView)
                oldView.Loaded -= OnViewLoaded;
            Content = null;

            if (dialog == null)
                return;

            var view = dialog.Control as FrameworkElement;
            if (view == null)
            {
                view = dialog.CreateControl();
            }
            else
            {
                // The view of a dialog shown again (a wizard page after Back) moves here.
                switch (view.Parent)
                {
                    case ContentControl host:
                        host.Content = null;
                        break;
                    case Panel panel:
                        panel.Children.Remove(view);
                        break;
                    case Decorator decorator:
                        decorator.Child = null;
                        break;
                }
            }

            view.Loaded += OnViewLoaded;
            Content = view;
        }

        private async void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            // Only the view shown now; a view replaced meanwhile has lost its handler already.
            var dialog = Dialog;
            if (dialog != null && ReferenceEquals(sender, Content) && !dialog.IsClosed)
                await dialog.Load();
        }
    }
}
