/*
 * Shows an account's storage quota for a browser item as a used-space percentage. OnBuiltUp, which
 * needs TriggerService to be set, subscribes to FreeSpaceUpdated events and then either uses the
 * quota already on the account or fetches one in the background. A successful fetch stores the
 * quota on the account and the fetch time in the cache, and a failure lands in Error. Dispose ends
 * the subscription.
 */
using System;
using System.Threading.Tasks;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications;
using DalmeLio.Core.Services;
using DalmeLio.Models.Constants;
using GalaSoft.MvvmLight;
using Autofac;
using CacheKey = DalmeLio.Models.Constants.CacheKey;

public sealed class StorageQuotaViewModel : ViewModelBase, IBuildUpInitialize, IDisposable
{
    private StorageQuota quota;
    private Exception error;
    private ICacheService cacheService;
    private ITriggerService triggerService;
    private readonly BrowserItemViewModel item;

    public StorageQuotaViewModel(BrowserItemViewModel item)
    {
        this.item = item;
    }

    public ICacheService CacheService
    {
        get => cacheService;
        set => cacheService = value;
    }
    public ITriggerService TriggerService
    {
        get => triggerService;
        set => triggerService = value;
    }

    public int Value
    {
        get
        {
            if (!HasQuota || Quota.IsUnlimited) return 0;
            // Example: 30 of 120 used gives 30 / 120 * 100 = 25. The cast truncates, so 99.9
            // percent shows as 99.
            return (int)((double)Quota.UsedSpace / (double)Quota.TotalSpace * 100);
        }
    }
    public bool HasQuota => Quota != null && !Quota.IsUnlimited;

    public Exception Error
    {
        get => error;
        set
        {
            if (Equals(value, error)) return;
            error = value;
            RaisePropertyChanged(nameof(Error));
        }
    }
    public StorageQuota Quota
    {
        get => quota;
        private set
        {
            if (Equals(value, quota)) return;
            quota = value;
            RaisePropertyChanged(nameof(Quota));
            // Value and HasQuota are derived from Quota, so their change is raised as well.
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(HasQuota));
        }
    }
    public BrowserItemViewModel Vm => item;

    public async Task RefreshQuotaAsync()
    {
        var manager = ConnectionManagerProvider.GetConnectionManager(Vm.Account);
        try
        {
            Quota = await manager.GetQuota(Vm.Model);
            if (Quota != null)
            {
                Vm.Account.Quota = Quota;
                CacheService?.Set(CachePrefix.GetKey(CacheKey.FreeQuotaUpdatedTime, Vm.Account.ID), DateTime.Now);
            }
        }
        catch (Exception ex)
        {
            Error = ex;
        }
    }

    public void Dispose()
    {
        TriggerService.UnsubscribeFromAll(this);
    }

    public void OnBuiltUp()
    {
        TriggerService.Subscribe<FreeSpaceUpdated>(this, Handle);
        var lastTime = CacheService?.Get<DateTime>(CachePrefix.GetKey(CacheKey.FreeQuotaUpdatedTime, Vm.Account.ID));

        if (Vm.Account.Quota == null)
        {
            Task.Run(RefreshQuotaAsync);
        }
        else
        {
            Quota = Vm.Account.Quota;

            // lastTime is null only when no cache service is set, and then the account's quota is
            // kept without a refresh.
            if (lastTime != null)
            {
                var span = DateTime.Now - lastTime;
                // If less than two minutes have passed since the last recorded fetch, the
                // account's quota is kept as it is.
                if (span?.TotalMinutes < 2) return;
                Task.Run(RefreshQuotaAsync);
            }
        }
    }

    private void Handle(FreeSpaceUpdated obj)
    {
        // Events for other accounts are ignored.
        if (Vm.Account.ID != obj.AccountId) return;
        Quota = obj.Quota;
    }
}
