/*
 * Lists the apps that can create new documents in a dialog, grouped and sorted by their type
 * label, and lets the user pick one. On load it fetches the creation apps, orders them by creation
 * behavior, and wraps each in an entry view model that is added to the collection behind the
 * grouped view. Choosing an entry enables the open command. Opening closes the dialog with a true
 * result unless the chosen app has no host storage for the local account; in that case a
 * missing-account dialog is shown and this dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using DalmeLio.Apps.Views;
using DalmeLio.Browser.Browser;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight.Command;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Apps.ViewModels;

public class CreateDocumentDialogViewModel : DialogViewModel<CreateDocumentDialog>
{
    private CreateDocumentEntryViewModel _selectedApp;
    private ICollectionView _appsView;
    private ObservableCollection<CreateDocumentEntryViewModel> _apps;
    private RelayCommand _openCommand;
    private RelayCommand _cancelCommand;

    public CreateDocumentDialogViewModel()
    {
        OpenCommand = new RelayCommand(OpenAction, OpenCanExecute);
        CancelCommand = new RelayCommand(CancelCommandAction);
        _apps = new ObservableCollection<CreateDocumentEntryViewModel>();
        // The view wraps the live collection, so entries added later in OnLoaded show up without
        // rebuilding the view.
        AppsView = CollectionViewSource.GetDefaultView(_apps);
        AppsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(CreateDocumentEntryViewModel.AppType)));
        // Sorting on the same key as the grouping keeps the groups in ascending order of their
        // localized type label.
        AppsView.SortDescriptions.Add(
            new SortDescription(nameof(CreateDocumentEntryViewModel.AppType), ListSortDirection.Ascending));
    }


    public override string Title => Loc.Get("NewFile");

    public RelayCommand OpenCommand
    {
        get { return _openCommand; }
        set { _openCommand = value; }
    }

    public RelayCommand CancelCommand
    {
        get { return _cancelCommand; }
        set { _cancelCommand = value; }
    }

    public System.Windows.Input.ICommand MouseDoubleClickCommand =>
        new DelegateCommand<System.Windows.Input.MouseButtonEventArgs>(MouseDoubleClickCommandAction);

    public ICollectionView AppsView
    {
        get { return _appsView; }
        private set
        {
            if (Equals(value, _appsView))
                return;

            _appsView = value; RaisePropertyChanged(nameof(AppsView));
        }
    }

    public CreateDocumentEntryViewModel SelectedApp
    {
        get { return _selectedApp; }
        set
        {
            _selectedApp = value;
            RaisePropertyChanged(() => SelectedApp);
            // Re-queries OpenCanExecute so the open button follows the selection, becoming enabled
            // when an entry is picked and disabled when the selection is cleared.
            OpenCommand.RaiseCanExecuteChanged();
        }
    }

    protected override async Task OnLoaded()
    {
        try
        {
            IsBusy = true;
            // Ordering descending on a bool puts true first, so the final order is OpenWithStorage
            // apps, then OpenLocally, then OpenWithLimitedStorage, then any others. ToArray runs
            // the query inside the try, so failures are caught below.
            IEnumerable<AppBase> documentApps = AppsManager.Instance.GetDocumentCreationApps()
                .OrderByDescending(
                    app => app.GetCreateDocumentBehavior() == DocumentCreationBehavior.OpenWithStorage)
                .ThenByDescending(app => app.GetCreateDocumentBehavior() == DocumentCreationBehavior.OpenLocally)
                .ThenByDescending(app => app.GetCreateDocumentBehavior() == DocumentCreationBehavior.OpenWithLimitedStorage)
                .ToArray();

            foreach (var app in documentApps)
            {
                _apps.Add(new CreateDocumentEntryViewModel(app));
            }
        }
        catch (Exception ex)
        {
            // A load failure shows the full exception text, then closes the dialog with a true
            // result.
            await Dialog.ShowDialog(DialogsUtil.Error(title: Loc.Get("Error"), text: ex.ToString(), header: Loc.Get("Error")));
            await CloseDialog(true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void MouseDoubleClickCommandAction(System.Windows.Input.MouseButtonEventArgs e)
    {
        // Only double-clicks that land inside a list item open the selection; clicks on empty
        // space outside any item are ignored.
        if (GuiUtils.FindParent<System.Windows.Controls.ListViewItem>((System.Windows.DependencyObject)e.OriginalSource) is not null)
            OpenAction();
    }

    private async void OpenAction()
    {
        // A null host storage for the local account means the account this app needs is missing,
        // so the user is told by name instead of the dialog closing.
        if (SelectedApp is not null && SelectedApp.App.GetHostStorage(AccountsProvider.Instance.LocalAccount) is null)
        {
            await Dialog.ShowDialog(new NoRequiredAccountDialogViewModel(SelectedApp.App.HostStorageName).BuildUp());
        }
        else
        {
            await CloseDialog(true);
        }
    }

    private bool OpenCanExecute()
    {
        return SelectedApp != null;
    }

    private void CancelCommandAction()
    {
        CloseDialog(false);
    }
}
