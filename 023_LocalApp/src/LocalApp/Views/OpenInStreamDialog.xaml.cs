/*
 * Assigns the view model as DataContext before InitializeComponent, so bindings resolve against it
 * as the XAML loads.
 */
using LocalApp.ViewModels;

namespace LocalApp.Views
{
  /// <summary>
  /// Interaction logic for OpenInStreamDialog.xaml
  /// </summary>
  public partial class OpenInStreamDialog : System.Windows.Controls.UserControl
  {
    public OpenInStreamDialog(OpenInStreamSubDialogViewModel ctx)
    {
      this.DataContext = ctx;
      InitializeComponent();
    }

  }
}
