/*
 * Code-behind that binds the webhooks dialog view model as DataContext, then loads the markup.
 */
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class WebhooksDialogView : UserControl
    {
        internal WebhooksDialogView(WebhooksDialogViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
