/*
 * Shows how full the storage of a browser item's account is. OnBuiltUp subscribes to free-space
 * notifications and takes the quota already kept on the account. It starts a background refresh
 * when the account has no quota, or when the fetch time recorded in the cache service is two
 * minutes old or more. A refresh asks the account's connection manager for the quota, keeps the
 * result on the account and records the time. TriggerService must be set before OnBuiltUp and
 * Dispose.
 */
using DalmeLio.Core.Base;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Models.Constants;
using System;

public sealed class StorageQuotaViewModel : ViewModelBase, IBuildUpInitialize, IDisposable
{
    private StorageQuota _quota;
    private Exception _lockError;
    private DalmeLio.Core.Services.ICacheService _cacheService;
    private DalmeLio.Core.Services.ITriggerService _triggerService;
    private readonly DalmeLio.Browser.Item.BrowserItemViewModel _parent;

    public StorageQuotaViewModel(DalmeLio.Browser.Item.BrowserItemViewModel vm)
    {
        _parent = vm;
        LeakTracker.Track(this);
    }

    public DalmeLio.Core.Services.ICacheService CacheService
    {
        get { return _cacheService; }
        set { _cacheService = value; }
    }

    public DalmeLio.Core.Services.ITriggerService TriggerService
    {
        get { return _triggerService; }
        set { _triggerService = value; }
    }

    public int Value
    {
        get
        {
            if (!HasQuota || Quota.IsUnlimited)
                return 0;

            // Percentage used, cut down to a whole number: 750 used of 1000 gives 75. It is zero
            // while there is no quota or the quota is unlimited.
            return (int)((double)Quota.UsedSpace / Quota.TotalSpace * 100);
        }
    }

    public bool HasQuota
    {
        get
        {
            var q = Quota;
            return q != null && !q.IsUnlimited;
        }
    }

    public Exception Error
    {
        get { return _lockError; }
        set
        {
            if (Equals(value, _lockError))
                return;

            _lockError = value;
            RaisePropertyChanged(nameof(Error));
        }
    }

    public StorageQuota Quota
    {
        get { return _quota; }
        private set
        {
            if (Equals(value, _quota))
                return;

            // Value and HasQuota are derived from the quota, so their bindings are told they
            // changed too.
            _quota = value;
            RaisePropertyChanged(nameof(Quota));
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(HasQuota));
        }
    }

    public DalmeLio.Browser.Item.BrowserItemViewModel Vm
    {
        get { return _parent; }
    }

    public async System.Threading.Tasks.Task RefreshQuotaAsync()
    {
        var connectionManager = DalmeLio.Core.Base.ConnectionManagerProvider.GetConnectionManager(Vm.Account);

        try
        {
            var result = await connectionManager.GetQuota(Vm.Model);

            Quota = result;
            Error = null;

            if (Quota != null)
            {
                // The account keeps the quota so the next view built for it can show it at once.
                // The time stored here drives the two-minute check in OnBuiltUp.
                Vm.Account.Quota = Quota;
                _cacheService?.Set(CachePrefix.GetKey(CacheKey.AccountFreeSpace, Vm.Account.ID), DateTime.Now);
            }
        }
        catch (Exception ex)
        {
            // A failure is kept in Error rather than thrown, because OnBuiltUp starts this method
            // without awaiting it.
            Error = ex;
        }
    }

    public void Dispose()
    {
        TriggerService.UnsubscribeFromAll(this);
    }

    public void OnBuiltUp()
    {
        TriggerService.Subscribe<DalmeLio.Core.Models.Notifications.FreeSpaceUpdated>(this, OnFreeSpaceUpdated);
         
        // This is null when no cache service is set, and then no timed refresh follows.
        DateTime? lastTimeUpdateExecutedDate = CacheService?.Get<DateTime>(CachePrefix.GetKey(CacheKey.AccountFreeSpace, Vm.Account.ID));

        if (Vm.Account.Quota == null)
        {
           global::System.Threading.Tasks.Task.Run(RefreshQuotaAsync);
            return;
        }

        Quota = Vm.Account.Quota;

        if (!lastTimeUpdateExecutedDate.HasValue)
            return;

        var howMuchTimeElapsedSinceLastUpdate = DateTime.Now - lastTimeUpdateExecutedDate;
        // Example: a fetch recorded at 10:00 and a view built at 10:03 gives 3 minutes, so the
        // quota is fetched again.
        if (howMuchTimeElapsedSinceLastUpdate?.TotalMinutes >= 2)
            global::System.Threading.Tasks.Task.Run(RefreshQuotaAsync);
    }

    private void OnFreeSpaceUpdated(DalmeLio.Core.Models.Notifications.FreeSpaceUpdated notification)
    {
        if (Vm.Account.ID != notification.AccountId)
            return;

        Quota = notification.Quota;
    }
}
