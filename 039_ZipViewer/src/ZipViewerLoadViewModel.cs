/*
 * When the view's loaded command runs, shows a titled dialog built from ZipViewerDialogViewModel
 * on the viewer's overlay. The stored dialog reference makes later loaded events do nothing, so
 * each view model shows the dialog at most once. The LoadedCommand getter creates a new command on
 * every read.
 */
using DalmeLio.Core.Misc;
using GalaSoft.MvvmLight;
using NeatView.ViewModels;
using NeatView.Misc;
using System.Windows;
using System.Windows.Input;
using ZipViewer;
using ZipViewer.ViewModels;

sealed class ZipViewerLoadViewModel : ViewModelBase
{
    private readonly App app;
    private readonly Viewer viewer;

    private TitledDialogViewModel dialog;

    public ZipViewerLoadViewModel(App app, Viewer viewer)
    {
        this.app = app;
        this.viewer = viewer;
    }

    public ICommand LoadedCommand
    {
        get { return new DelegateCommand<RoutedEventArgs>(OnLoaded); }
    }

    void OnLoaded(RoutedEventArgs e)
    {
        if (dialog != null)
            return;

        dialog = new ZipViewerDialogViewModel(app).BuildUp(false).AsTitleDialog(true);

        viewer.DialogOverlay.ShowDialog(dialog, false, null, true, false, default(Thickness));
    }
}
