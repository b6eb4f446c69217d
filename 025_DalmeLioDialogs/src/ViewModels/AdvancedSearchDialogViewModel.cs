/*
 * The view model behind a search dialog where the user combines a name, an item kind, file
 * categories, typed extensions, a size limit and a date window into a SearchCriteria. Every
 * property setter stores its field, raises its own change notice and then calls RaiseChanged,
 * which refreshes the Summary text and makes WPF re-query command availability, so CanSearch is
 * checked again after each edit. BuildCriteria is the single place where the fields become
 * criteria, and both CanSearch and DoSearch rely on it. BuildSummary describes the same rules in
 * words. DoSearch closes the dialog first and then passes the criteria and the chosen folders to
 * OnStartSearch.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using NeatView.ViewModels.Messages;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Search;
using DalmeLio.Dialogs.ViewModels.RecentFiles;
using DalmeLio.Dialogs.Views;
using static System.Windows.Input.CommandManager;
using static NeatView.Misc.GuiUtils;
using static DalmeLio.Core.Localization.Loc;

namespace DalmeLio.Dialogs.ViewModels
{
    public partial class AdvancedSearchDialogViewModel(List<BrowserItemViewModel> scopeFolders,
                                                       bool allowAccountSelection, string scopeName,
                                                       string initialName = null)
        : DialogViewModel<AdvancedSearchDialog>
    {
        /// <summary>
        /// A null folder list becomes empty, so when account selection is off DoSearch finds no
        /// scope and returns without closing.
        /// </summary>
        private readonly List<BrowserItemViewModel> _scopeFolders = scopeFolders ?? [];
        private string _name = initialName ?? string.Empty;
        private string _extensions = string.Empty;
        private KindFilter _kindIndex = KindFilter.All;
        private SizeFilterMode _sizeOptionIndex = SizeFilterMode.AnySize;
        private SizeUnit _sizeUnitIndex = SizeUnit.MB;
        private string _sizeValue = string.Empty;
        private DateFilterMode _dateOptionIndex = DateFilterMode.AnyDate;
        private bool _catImages, _catDocs, _catPdf, _catVideos, _catAudio;

        /// <summary>
        /// The combo box index is cast straight to KindFilter, so these labels must stay in the
        /// same order as that enum's values.
        /// </summary>
        private readonly string[] _kindOptions =
        [
            Get(nameof(AdvancedSearchDialog.KIND_ALL_VALUE)),
            Get(nameof(AdvancedSearchDialog.KIND_FILES_ONLY)),
            Get(nameof(AdvancedSearchDialog.KIND_FOLDERS_ONLY))
        ];
        private readonly string[] _sizeOptions =
        [
            Get(nameof(AdvancedSearchDialog.SIZE_ANY_SIZE)),
            Get(nameof(AdvancedSearchDialog.SIZE_LARGER_THAN)),
            Get(nameof(AdvancedSearchDialog.SIZE_SMALLER_THAN))
        ];
        /// <summary>
        /// BuildSummary reads this array with (int)_sizeUnitIndex, so the order must match
        /// SizeUnit; these unit labels are not localized.
        /// </summary>
        private readonly string[] _sizeUnits = [ "KB", "MB", "GB" ];
        /// <summary>
        /// BuildSummary reads this array with (int)_dateOptionIndex and lowercases the entry, so
        /// the order must match DateFilterMode.
        /// </summary>
        private readonly string[] _dateOptions =
        [
            Get(nameof(AdvancedSearchDialog.DATE_ANYTIME)),
            Get(nameof(AdvancedSearchDialog.DATE_TODAY)),
            Get(nameof(AdvancedSearchDialog.DATE_LAST_WEEK)),
            Get(nameof(AdvancedSearchDialog.DATE_LAST_30_DAYS)),
            Get(nameof(AdvancedSearchDialog.DATE_THIS_YEAR))
        ];

        public delegate void StartSearchDelegate(SearchCriteria criteria, List<BrowserItemViewModel> folders);
        /// <summary>
        /// Invoked through a null-conditional call, so if nothing is subscribed the dialog still
        /// closes but no search starts.
        /// </summary>
        public StartSearchDelegate OnStartSearch;

        public override string Title => Get(nameof(AdvancedSearchDialog.ADVANCED_SEARCH));
        public override object Icon => FlatIcon.Get(nameof(FlatIcon.Glyphs.Search));

        protected override System.Windows.Input.ICommand EscCommand => Cancel;
        /// <summary>
        /// Enter runs the same command as the Search button, and Esc runs the same command as
        /// Cancel.
        /// </summary>
        protected override System.Windows.Input.ICommand EnterCommand => Search;

        public System.Windows.Input.ICommand Search => new DelegateCommand(DoSearch, CanSearch);
        public System.Windows.Input.ICommand Cancel => new DelegateCommand(DoCancel);
        public System.Windows.Input.ICommand SelectAllAccounts => new DelegateCommand(DoSelectAllAccounts);
        public System.Windows.Input.ICommand SelectNoAccounts => new DelegateCommand(DoSelectNoAccounts);

        public bool AllowAccountSelection => allowAccountSelection;
        /// <summary>
        /// The scope folders become the selectable accounts only when account selection is allowed;
        /// otherwise the list stays empty.
        /// </summary>
        public List<BrowserItemViewModel> Accounts { get; } = allowAccountSelection ? scopeFolders ?? [] : [];

        public string[] KindOptions => _kindOptions;
        public string[] SizeOptions => _sizeOptions;
        public string[] SizeUnits => _sizeUnits;
        public string[] DateOptions => _dateOptions;

        public string Name
        {
            get => _name;

            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
                RaiseChanged();
            }
        }
        public string Extensions
        {
            get => _extensions;

            set
            {
                _extensions = value;
                RaisePropertyChanged(nameof(Extensions));
                RaiseChanged();
            }
        }
        /// <summary>
        /// The setter also notifies FileFiltersEnabled, because choosing folders only turns off the
        /// category, extension and size inputs.
        /// </summary>
        public int KindIndex
        {
            get => (int)_kindIndex;

            set
            {
                _kindIndex = (KindFilter)value;
                RaisePropertyChanged(nameof(KindIndex));
                RaisePropertyChanged(nameof(FileFiltersEnabled));
                RaiseChanged();
            }
        }
        /// <summary>
        /// The setter also notifies ShowSizeValue, so the value box hides again when the mode
        /// returns to any size.
        /// </summary>
        public int SizeOptionIndex
        {
            get => (int)_sizeOptionIndex;

            set
            {
                _sizeOptionIndex = (SizeFilterMode)value;
                RaisePropertyChanged(nameof(SizeOptionIndex));
                RaisePropertyChanged(nameof(ShowSizeValue));
                RaiseChanged();
            }
        }
        public int SizeUnitIndex
        {
            get => (int)_sizeUnitIndex;

            set
            {
                _sizeUnitIndex = (SizeUnit)value;
                RaisePropertyChanged(nameof(SizeUnitIndex));
                RaiseChanged();
            }
        }
        public string SizeValue
        {
            get => _sizeValue;

            set
            {
                _sizeValue = value;
                RaisePropertyChanged(nameof(SizeValue));
                RaiseChanged();
            }
        }
        public int DateOptionIndex
        {
            get => (int)_dateOptionIndex;

            set
            {
                _dateOptionIndex = (DateFilterMode)value;
                RaisePropertyChanged(nameof(DateOptionIndex));
                RaiseChanged();
            }
        }
        public bool CatImages
        {
            get => _catImages;

            set
            {
                _catImages = value;
                RaisePropertyChanged(nameof(CatImages));
                RaiseChanged();
            }
        }
        public bool CatDocs
        {
            get => _catDocs;

            set
            {
                _catDocs = value;
                RaisePropertyChanged(nameof(CatDocs));
                RaiseChanged();
            }
        }
        public bool CatPdf
        {
            get => _catPdf;

            set
            {
                _catPdf = value;
                RaisePropertyChanged(nameof(CatPdf));
                RaiseChanged();
            }
        }
        public bool CatVideos
        {
            get => _catVideos;

            set
            {
                _catVideos = value;
                RaisePropertyChanged(nameof(CatVideos));
                RaiseChanged();
            }
        }
        public bool CatAudio
        {
            get => _catAudio;

            set
            {
                _catAudio = value;
                RaisePropertyChanged(nameof(CatAudio));
                RaiseChanged();
            }
        }

        /// <summary>
        /// This matches BuildCriteria, which skips every file-only filter when the kind is
        /// FoldersOnly.
        /// </summary>
        public bool FileFiltersEnabled => _kindIndex != KindFilter.FoldersOnly;
        public bool ShowSizeValue => _sizeOptionIndex != SizeFilterMode.AnySize;

        public string Summary => BuildSummary();

        /// <summary>
        /// The name box gets focus with its text selected, so a prefilled initialName can be typed
        /// over right away.
        /// </summary>
        protected override async Task OnLoaded()
        {
            Dialog.NameBox.Focus();
            Dialog.NameBox.SelectAll();
            await base.OnLoaded();
        }

        /// <summary>
        /// When accounts can be picked, at least one must be selected; a null Dialog counts as
        /// zero. The criteria built from the current fields must also be non-empty.
        /// </summary>
        private bool CanSearch()
        {
            if (AllowAccountSelection)
            {
                if ((Dialog?.AccountsList.SelectedItems.Count ?? 0) == 0) return false;
            }
            return !BuildCriteria().IsEmpty;
        }

        private void DoSearch()
        {
            // The scope is the accounts selected in the list, or else the fixed folders passed to
            // the constructor.
            var scope = AllowAccountSelection
                ? Dialog.AccountsList.SelectedItems.Cast<BrowserItemViewModel>().ToList()
                : _scopeFolders;
            if (!scope.Any()) return;
            // The dialog closes before the callback runs, and BuildCriteria is called again here,
            // so the criteria reflect the fields at the moment of the click.
            CloseDialog(true);
            OnStartSearch?.Invoke(BuildCriteria(), scope);
        }

        private void RaiseChanged()
        {
            RaisePropertyChanged(nameof(Summary));
            // This calls CommandManager.InvalidateRequerySuggested through the Invoke helper,
            // which makes bound commands such as Search ask CanSearch again.
            Invoke(InvalidateRequerySuggested, true);
        }

        /// <summary>
        /// A blank or whitespace name becomes null rather than an empty filter; any other name is
        /// trimmed. Kind values other than FilesOnly and FoldersOnly map to EntryKind.Any.
        /// </summary>
        private SearchCriteria BuildCriteria()
        {
            var criteria = new SearchCriteria
            {
                NameContains = string.IsNullOrWhiteSpace(Name) ? null : Name.Trim(),
                Kind = _kindIndex switch
                {
                    KindFilter.FilesOnly => EntryKind.File,
                    KindFilter.FoldersOnly => EntryKind.Folder,
                    _ => EntryKind.Any
                }
            };
            // When only folders are wanted, category flags, typed extensions and size are ignored
            // even if they are set.
            if (criteria.Kind != EntryKind.Folder)
            {
                // Each selected category adds its whole extension list through AddExtension. The
                // parsed typed extensions are then added straight to the Extensions collection.
                foreach (FileCategory cat in SelectedCategories)
                    foreach (string e in FileCategoryHelper.GetExtensions(cat)) criteria.AddExtension(e);
                foreach (string e in SearchCriteria.ParseExtensions(Extensions)) criteria.Extensions.Add(e);
                ApplySize(criteria);
            }
            ApplyDate(criteria);
            return criteria;
        }

        /// <summary>
        /// A comma becomes a dot and parsing uses the invariant culture, so "1,5" and "1.5" both
        /// give 1.5. Null is treated as empty and fails, and negative numbers are rejected.
        /// </summary>
        private bool TryGetSize(out double value)
        {
            return double.TryParse((SizeValue ?? string.Empty).Trim().Replace(',', '.'),
                                   System.Globalization.NumberStyles.Float,
                                   System.Globalization.CultureInfo.InvariantCulture, out value) && value >= 0;
        }

        /// <summary>
        /// An unparsable or negative value adds no size filter at all rather than blocking the
        /// search. For example, 1.5 with MB gives 1.5 × 1048576 = 1572864 bytes, and the cast drops
        /// any fraction of a byte. KB is the fallback unit.
        /// </summary>
        private void ApplySize(SearchCriteria criteria)
        {
            if (_sizeOptionIndex == SizeFilterMode.AnySize) return;
            if (!TryGetSize(out double value)) return;
            long factor = _sizeUnitIndex switch
            {
                SizeUnit.MB => 1024L * 1024L,
                SizeUnit.GB => 1024L * 1024L * 1024L,
                _ => 1024L
            };
            criteria.SizeBytes = (long)(value * factor);
            criteria.SizeComparison = _sizeOptionIndex == SizeFilterMode.LargerThan
                ? SizeComparison.Larger : SizeComparison.Smaller;
        }

        /// <summary>
        /// Each threshold is measured from local midnight today. LastWeek is seven days before that
        /// and LastMonth is thirty days before it, while ThisYear is January 1. Any date that is
        /// set is always compared as After.
        /// </summary>
        private void ApplyDate(SearchCriteria criteria)
        {
            DateTime? threshold = _dateOptionIndex switch
            {
                DateFilterMode.Today => DateTime.Today,
                DateFilterMode.LastWeek => DateTime.Today.AddDays(-7),
                DateFilterMode.LastMonth => DateTime.Today.AddDays(-30),
                DateFilterMode.ThisYear => new DateTime(DateTime.Today.Year, 1, 1),
                _ => null
            };
            if (threshold is null) return;
            criteria.DateComparison = DateComparison.After;
            criteria.Date = threshold;
        }

        /// <summary>
        /// The kind label always comes first. The other parts are added only when their filter is
        /// active, and all parts are joined with " | ".
        /// </summary>
        private string BuildSummary()
        {
            var parts = new List<string>();
            parts.Add(_kindIndex switch
            {
                KindFilter.FilesOnly => Get(nameof(AdvancedSearchDialog.KIND_FILES_COMPACT)),
                KindFilter.FoldersOnly => Get(nameof(AdvancedSearchDialog.KIND_FOLDERS_COMPACT)),
                _ => Get(nameof(AdvancedSearchDialog.KIND_ALL_COMPACT))
            });
            if (!string.IsNullOrWhiteSpace(Name)) parts.Add(Get(nameof(AdvancedSearchDialog.SUMMARY_NAMED_AS), Name.Trim()));
            if (_kindIndex != KindFilter.FoldersOnly)
            {
                // Categories without a localized label fall back to their enum name.
                List<string> types = [.. SelectedCategories.Select(c => c switch
                {
                    FileCategory.Images => Get(nameof(AdvancedSearchDialog.CAT_IMAGES_LIST)),
                    FileCategory.Docs => Get(nameof(AdvancedSearchDialog.CAT_DOCUMENTS_LIST)),
                    FileCategory.PDF => Get(nameof(AdvancedSearchDialog.CAT_PDF_BOOKS_COMPACT)),
                    FileCategory.Videos => Get(nameof(AdvancedSearchDialog.CAT_VIDEO_LIST)),
                    FileCategory.Audio => Get(nameof(AdvancedSearchDialog.CAT_AUDIO_LIST)),
                    _ => c.ToString()
                })];
                if (!string.IsNullOrWhiteSpace(Extensions))
                    types.AddRange(SearchCriteria.ParseExtensions(Extensions).Select(e => e.ToUpperInvariant()));
                if (types.Any()) parts.Add(string.Join(" | ", types));
                // The size part appears only when the value parses, the same test ApplySize uses.
                // It shows the text as typed, so "1,5" is shown with its comma.
                if (_sizeOptionIndex != SizeFilterMode.AnySize && TryGetSize(out _))
                    parts.Add(Get(_sizeOptionIndex == SizeFilterMode.LargerThan ? nameof(AdvancedSearchDialog.SUMMARY_LARGER_THAN)
                                                                                : nameof(AdvancedSearchDialog.SUMMARY_SMALLER_THAN), SizeValue, SizeUnits[(int)_sizeUnitIndex]));
            }
            if (_dateOptionIndex != DateFilterMode.AnyDate)
                parts.Add(Get(nameof(AdvancedSearchDialog.SUMMARY_MODIFIED), DateOptions[(int)_dateOptionIndex].ToLowerInvariant()));
            // The scope reads as picked accounts when selection is allowed, as everything in the
            // folder when scopeName is empty, and otherwise as only the named scope.
            string scope = AllowAccountSelection ? Get(nameof(AdvancedSearchDialog.SCOPE_PICKED_ACCOUNTS))
                         : string.IsNullOrEmpty(scopeName) ? Get(nameof(AdvancedSearchDialog.SCOPE_ALL_IN_FOLDER))
                         : Get(nameof(AdvancedSearchDialog.SCOPE_ONLY_IN), scopeName);
            return Get(nameof(AdvancedSearchDialog.SUMMARY_FORMAT), string.Join(" | ", parts), scope);
        }

        /// <summary>
        /// The dialog counts as focused whenever keyboard focus is anywhere inside it, not only on
        /// the dialog itself.
        /// </summary>
        protected override bool IsFocused()
        {
            return Dialog.IsKeyboardFocusWithin;
        }
        private void DoCancel()
        {
            CloseDialog(false);
        }
        /// <summary>
        /// This has no effect until the dialog view is attached.
        /// </summary>
        private void DoSelectAllAccounts()
        {
            Dialog?.AccountsList.SelectAll();
        }
        private void DoSelectNoAccounts()
        {
            Dialog?.AccountsList.UnselectAll();
        }
    }
}
