/*
 * Dialog view model whose two commands both close the dialog with true. Only OpenStreamCommand
 * sets IsOpenInStream, which is how the caller tells the choices apart. Each command getter builds
 * a new DelegateCommand.
 */
using System.Windows.Input;
using LocalApp.Views;
using NeatView.Misc;
using NeatView.ViewModels;

namespace LocalApp.ViewModels
{
  public class OpenInStreamSubDialogViewModel : DialogViewModel<OpenInStreamDialog>
  {
    private bool isOpenInStream;
    public bool IsOpenInStream
    {
      get { return this.isOpenInStream; }
      private set { this.isOpenInStream = value; }
    }

    public ICommand OpenStreamCommand
    {
      get
      {
        return new DelegateCommand(() =>
        {
          this.IsOpenInStream = true;
          this.CloseDialog(true);
        });
      }
    }

    public ICommand DownloadAndOpenCommand
    {
      get
      {
        return new DelegateCommand(() =>
        {
          CloseDialog(true);
        });
      }
    }

  }
}
