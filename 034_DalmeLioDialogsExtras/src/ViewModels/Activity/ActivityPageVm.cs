using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Extras.Views;
using DalmeLio.Models.Activity;
using DalmeLio.Requests.Services;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using NeatView.ViewModels;
using Serilog;

namespace DalmeLio.Dialogs.Extras.ViewModels.Activity
{
    /// <summary>
    /// The activity log page: the newest entries of the activity store, optionally scoped to one
    /// source, one job (SourceId) and one run (CorrelationId), filtered by a search text. One page
    /// is open at a time; opening it again re-scopes and selects the open one.
    /// </summary>
    public class ActivityPageVm : DialogViewModel<ActivityPage>
    {
        private const int MaxEntries = 1000;

        private static ActivityPageVm _current;

        private readonly ObservableCollection<ActivityEntryVm> _items = new ObservableCollection<ActivityEntryVm>();
        private ActivitySource? _source;
        private string _sourceId;
        private string _sourceName;
        private string _correlationId;
        private string _search;

        public IActivityRequestsService ActivityRequestsService { get; set; }

        public ObservableCollection<ActivityEntryVm> Items => _items;

        public ActivitySource? Source => _source;

        public string SourceId => _sourceId;

        public string SourceName => _sourceName;

        public string CorrelationId => _correlationId;

        public bool IsScoped => _source.HasValue || !string.IsNullOrEmpty(_sourceId) || !string.IsNullOrEmpty(_correlationId);

        public string Search
        {
            get => _search;
            set
            {
                if (value == _search)
                    return;
                _search = value;
                RaisePropertyChanged(nameof(Search));
                _ = Reload();
            }
        }

        public override string Title => string.IsNullOrEmpty(_sourceName)
            ? Loc.Get("Activity.Title")
            : Loc.Get("Activity.Title") + " - " + _sourceName;

        public override object Icon => FlatIcon.Get("ActivityLog");

        public ICommand RefreshCommand => new DelegateCommand(() => _ = Reload());

        /// <summary>
        /// Drops the job and run scope and shows every entry.
        /// </summary>
        public ICommand ShowAllCommand => new DelegateCommand(() => ApplyScope(null, null, null, null));

        /// <summary>
        /// Opens the activity page for a source and job (both may be null for everything), or
        /// re-scopes and selects the page already open.
        /// </summary>
        public static ActivityPageVm Open(ActivitySource? source, string sourceId, string sourceName)
        {
            var page = _current;
            if (page != null && TabsControlManager.Instance.IsOpen(typeof(ActivityPageVm)))
            {
                page.ApplyScope(source, sourceId, sourceName, null);
                TabsControlManager.Instance.Select(typeof(ActivityPageVm));
                return page;
            }

            page = new ActivityPageVm().BuildUp();
            page.SetScope(source, sourceId, sourceName, null);
            _current = page;
            TabsControlManager.Instance.Open(page);
            return page;
        }

        /// <summary>
        /// Shows the entries of one source, job and run (correlationId); null parts are not
        /// filtered on.
        /// </summary>
        public void ApplyScope(ActivitySource? source, string sourceId, string sourceName, string correlationId)
        {
            SetScope(source, sourceId, sourceName, correlationId);
            _ = Reload();
        }

        private void SetScope(ActivitySource? source, string sourceId, string sourceName, string correlationId)
        {
            _source = source;
            _sourceId = sourceId;
            _sourceName = sourceName;
            _correlationId = correlationId;
            RaisePropertyChanged(nameof(Source));
            RaisePropertyChanged(nameof(SourceId));
            RaisePropertyChanged(nameof(SourceName));
            RaisePropertyChanged(nameof(CorrelationId));
            RaisePropertyChanged(nameof(IsScoped));
            RaisePropertyChanged(nameof(Title));
        }

        /// <summary>
        /// The query for the current scope and search text, newest entries first.
        /// </summary>
        public ActivityQuery BuildQuery()
        {
            return new ActivityQuery
            {
                Sources = _source.HasValue ? new List<ActivitySource> { _source.Value } : null,
                SourceId = _sourceId,
                CorrelationId = _correlationId,
                Search = _search,
                Take = MaxEntries
            };
        }

        protected override Task OnLoaded()
        {
            return Reload();
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            if (ReferenceEquals(_current, this))
                _current = null;
            return base.OnClosing(args);
        }

        private async Task Reload()
        {
            if (ActivityRequestsService == null)
                return;

            IsBusy = true;
            try
            {
                List<ActivityEntry> entries = await ActivityRequestsService.Get(BuildQuery());
                var rows = (entries ?? new List<ActivityEntry>())
                    .OrderByDescending(e => e.Timestamp)
                    .ThenByDescending(e => e.Ordinal)
                    .Select(e => new ActivityEntryVm(e))
                    .ToList();

                GuiUtils.Invoke(() =>
                {
                    _items.Clear();
                    foreach (var row in rows)
                        _items.Add(row);
                }, true);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to read the activity log");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
