/*
 * Drives the first page of the add-account wizard, where the user picks a storage provider. The
 * constructor builds one entry per registered account type from its attributes and exposes them
 * through a grouped, sorted collection view. On load, each entry gets a tier badge when the
 * current license plan is below what its provider needs. Choosing Next checks licensing, shows a
 * plan dialog if blocked, and otherwise builds the provider's authorization page as NextPage
 * before closing this page. The selection lives in the shared wizard context, so later pages see
 * the same service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using DalmeLio.BoxDrive;
using DalmeLio.Core.Base;
using DalmeLio.Core.Dialogs;
using DalmeLio.Core.Dialogs.WebAuthDialog;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Dialogs;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Dialogs.ViewModels.ModuleGroups;
using DalmeLio.Dialogs.Views.AddAccountWizard;

using DalmeLio.Local;
using DalmeLio.MicrosoftFiles;
using DalmeLio.Sftp;
using DalmeLio.Strato;
using DalmeLio.Srf;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using NeatView.Misc;
using NeatView.ViewModels;

using DalmeLio.Models.License;

namespace DalmeLio.Dialogs.ViewModels.Wizards.AddAccount
{
  public class AccountSelectionPageViewModel : WizardPageDialogViewModel<AccountSelectionPage>, IWizardPage
  {
    #region IWizardPage implementation

    private readonly AddAccountWizardContext _wizard;

    public AccountSelectionPageViewModel(AddAccountWizardContext wizard)
    {
      _wizard = wizard;

      // The list is built once per page instance, ordered by Order, and is the source the
      // collection view wraps.
      _services = GetServiceEntries();

      // The guards below leave grouping and sorting untouched if the default view already has
      // descriptions, so they are not added twice.
      _servicesCV = CollectionViewSource.GetDefaultView(_services);

      // set up categories/groups
      if (Services.GroupDescriptions.Count == 0)
        Services.GroupDescriptions.Add(new PropertyGroupDescription(nameof(StorageServiceEntry.ProviderTypeDisplay)));

      // Set up sorting.
      if (Services.SortDescriptions.Count == 0)
      {
        // Groups sort by display name first and by Order inside each group, so the view's order
        // overrides the list's own Order sort across groups.
        Services.SortDescriptions.Add(new SortDescription(nameof(StorageServiceEntry.ProviderTypeDisplay), ListSortDirection.Ascending));
        Services.SortDescriptions.Add(new SortDescription(nameof(StorageServiceEntry.Order), ListSortDirection.Ascending));
      }

      // Next is enabled only while a service is selected; the SelectedService setter re-raises
      // CanExecuteChanged so the button follows the selection.
      GoNextCommand = new RelayCommand(GoNext, () => SelectedService != null);
    }

    public GalaSoft.MvvmLight.Command.RelayCommand GoNextCommand { get; set; }

    /// <summary>Licensing service used to annotate/check tier-locked entries.</summary>
    public ILicensingService LicensingService { get; set; }

    public override string Title
    {
      get
      {
        return Loc.Get("AccAdd_Provider_Head");
      }
    }

    public override IWizardPage NextPage { get; set; }

    public override List<MenuItem> Buttons
    {
      get
      {
        // A new list and menu item are built on every read of Buttons.
        return new List<MenuItem>
        {
          // provider selection page uses the Next button only
          MenuItemFactory.Create(Loc.Get("Next"), GoNextCommand)
        };
      }
    }

    #endregion

    /// <summary>Marks each entry whose provider requires a higher plan than the current one with a tier badge.</summary>
    protected override Task OnLoaded()
    {
      foreach (var service in _services)
      {
        var provider = service.ProviderType;
        // ProviderType holds the group attribute name, so the tier is chosen per group: two
        // looked-up group names and the local group need Professional, every other group Free.
        var requiredTier = provider == StringResolver.Lookup(-121457194) ||
                           provider == StringResolver.Lookup(-121457182) ||
                           provider == LocalConstants.GroupName
          ? LicenseTier.Professional
          : LicenseTier.Free;

        string badge;
        switch (requiredTier)
        {
          case LicenseTier.Professional:
            badge = StringResolver.Lookup(-121457275);
            break;
          case LicenseTier.Enterprise:
            badge = StringResolver.Lookup(-121466106);
            break;
          // With Free as the required tier, the badge stays null, so such entries never get one.
          default:
            badge = null;
            break;
        }

        // The badge is shown only when the current plan does not meet the required tier; a
        // Professional-tier group on a Professional plan gets null.
        service.GroupTierBadge = LicensingService.MeetsTier(requiredTier) ? null : badge;
      }

      // Refresh makes the view re-read the entries after their badges were changed.
      Services.Refresh();
      return base.OnLoaded();
    }

    public StorageServiceEntry SelectedService
    {
      get { return _wizard.SelectedService; }
      // The value is written into the wizard context rather than a field, so it is shared with the
      // other wizard pages.
      set
      {
        _wizard.SelectedService = value;
        RaisePropertyChanged(() => SelectedService);
        GoNextCommand.RaiseCanExecuteChanged();
      }
    }

    private readonly List<StorageServiceEntry> _services;

    public ICollectionView Services => _servicesCV;

    private readonly ICollectionView _servicesCV;

    public ICommand SignupCommand
    {
      get
      {
        // A new command is created on every read; it opens the selected service's sign-up URL
        // through the shell's default handler and does nothing when no service or URL is set.
        return new DelegateCommand(() =>
        {
          var url = SelectedService?.NewAccountRegistrationUrl;

          if (url == null)
            return;

          Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        });
      }
    }

    private async void GoNext()
    {
      // NextPage is assigned before the dialog closes with true, so it is already set when the
      // page reports success.
      if (await CheckLicensingConstraints())
      {
        NextPage = BuildAuthPage();
        await CloseDialog(true);
      }
    }

    /// <summary>
    /// Returns true if the current tier allows the selected service and, for services open to all tiers,
    /// the connection limit has not been reached. Shows access-declined info dialog if blocked.
    /// </summary>
    private async Task<bool> CheckLicensingConstraints()
    {
      // The module group is the name of the assembly that defines the selected account type, which
      // is what the constants below are compared against.
      var moduleGroup = SelectedService?.Type?.Assembly.GetName().Name;
      var provider = SelectedService?.ProviderType;
      var tier = LicensingService.GetTier();

      // Dropbox, in either its plain assembly or the one with the "Managed" suffix, is the only
      // module open to every tier; it is limited by connection count instead.
      var isOpenToAllTiers = moduleGroup == DropBoxConstants.AssemblyName ||
                             moduleGroup == DropBoxConstants.AssemblyName + "Managed";

      if (!isOpenToAllTiers)
      {
        // Services not open to all tiers are refused on the Free tier only; any paid tier passes
        // without a count check.
        if (tier == LicenseTier.Free)
        {
          LicenseFeature blockingFeature;
          // The feature chosen decides which plan dialog is shown: local group first, then the
          // Srf/Strato modules, then MsFiles, Sftp or one looked-up module, else Multiprotocol.
          if (provider == LocalConstants.GroupName)
            blockingFeature = LicenseFeature.LocalProtocol;
          else if (moduleGroup == SrfConstants.AssemblyName || moduleGroup == StratoConstants.AssemblyName)
            blockingFeature = LicenseFeature.SrfStrato;
          else if (moduleGroup == MsFilesConstants.AssemblyName || moduleGroup == SftpConstants.AssemblyName || moduleGroup == StringResolver.Lookup(-121457324))
            blockingFeature = LicenseFeature.MsFilesSftpConnectionMethods;
          else
            blockingFeature = LicenseFeature.Multiprotocol;

          await ShowAccessDeclinedAsync(blockingFeature);
          return false;
        }

        return true;
      }

      if (IsConnectionLimitReached(LicensingService))
      {
        await ShowAccessDeclinedAsync(LicenseFeature.ConnectionLimit);
        return false;
      }

      return true;
    }

    /// <summary>Shows an access-declined info dialog pre-filled with license tier context.</summary>
    private Task ShowAccessDeclinedAsync(LicenseFeature feature)
    {
      // The dialog is told which tier unlocks the feature so it can present the required plan.
      var requiredTier = LicensingService.GetRequiredTier(feature);
      var dialog = Dialog.overlay.ShowDialog(new NotAvailableInThisPlanDialogViewModel(requiredTier, feature).BuildUp().AsTitleDialog());
      return dialog;
    }

    public static bool IsConnectionLimitReached(ILicensingService licensing)
    {
      var tier = licensing.GetTier();

      // Paid tiers have no connection limit.
      if (tier != LicenseTier.Free)
        return false;

      // Counts the stored accounts (connections) across all types, not just the selected service.
      var connectedCount = AccountsProvider.Instance.Accounts.Count();
      // Example: on the Free tier with three stored accounts, 3 >= 3 is true, so adding a fourth
      // Dropbox account is declined.
      return connectedCount >= 3;
    }

    private static string GetGroup(string originalServiceName)
    {
      string key;
      // An entry without a GroupAttribute reaches here with null and is grouped by whichever
      // branch it matches, while its ProviderType becomes LocKeys.Other.
      if (originalServiceName == StringResolver.Lookup(-121457194))
        key = StringResolver.Lookup(-121457265);
      else if (originalServiceName == StringResolver.Lookup(-121457182))
        key = StringResolver.Lookup(-121457237);
      else if (originalServiceName == LocalConstants.GroupName)
        key = LocKeys.AccAdd_Provider_Local_Head;
      else
        key = LocKeys.AccAdd_Provider_MiscellaneousSystems_Head;

      return Loc.Get(key);
    }

    private static List<StorageServiceEntry> GetServiceEntries()
    {
      var services = new List<StorageServiceEntry>();

      foreach (var type in AccountsProvider.Instance.AccountTypes)
      {
        var attrs = type.GetCustomAttributes(true);

        // Types marked AddDisabled are left out entirely, whereas types marked Disabled are listed
        // but with IsEnabled false.
        if (attrs.OfType<AddDisabledAttribute>().Any())
          continue;

        var note = attrs.OfType<NoteAttribute>().FirstOrDefault();
        var order = attrs.OfType<OrderAttribute>().FirstOrDefault();
        var signUpAttr = attrs.OfType<SignUpUrlAttribute>().FirstOrDefault();
        var groupAttr = attrs.OfType<GroupAttribute>().FirstOrDefault();
        var disabled = attrs.OfType<DisabledAttribute>().FirstOrDefault();
        var moduleName = type.Assembly.GetName().Name;

        // Image paths are built from the assembly name, e.g. module X gives
        // Dialogs;component/X/Resources/Logo.png, so every module must ship those resources; a
        // missing OrderAttribute gives Order 100.
        var serviceEntry = new StorageServiceEntry(type)
        {
          IsEnabled = disabled == null,
          Image = "Dialogs;component/" + moduleName + "/Resources/ServiceTypeImg.png",
          SmallImage = "Dialogs;component/" + moduleName + "/Resources/Logo.png",
          Note = note?.Note,
          NewAccountRegistrationUrl = signUpAttr?.Url,
          SignupText = signUpAttr?.Url == null ? null : Loc.Get(LocKeys.SignUp, signUpAttr.Name),
          Order = order?.Value ?? 100,
          ProviderType = groupAttr?.Name ?? LocKeys.Other,
          ProviderTypeDisplay = GetGroup(groupAttr?.Name)
        };

        services.Add(serviceEntry);
      }

      return services.OrderBy(t => t.Order).ToList();
    }

    private AuthBasePageViewModel BuildAuthPage()
    {
      AuthBasePageViewModel result = null;
      var accountAssembly = _wizard.ServiceAccount.GetType().Assembly;

      // Try to retrieve the assembly-specific auth page first
      var assemblySpecificAuthPageType = accountAssembly.GetTypes().SingleOrDefault(t => typeof(AuthBasePageViewModel).IsAssignableFrom(t));
      if (assemblySpecificAuthPageType != null)
      {
        result = (AuthBasePageViewModel)Activator.CreateInstance(assemblySpecificAuthPageType, _wizard)
          .BuildUp();
      }

      // If nothing was found fallback to default OAuth account page
      return result ?? new AuthorizeOAuthAccountPageViewModel(_wizard).BuildUp();
    }
  }
}
