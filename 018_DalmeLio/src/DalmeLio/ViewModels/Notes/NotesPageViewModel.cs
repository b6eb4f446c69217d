/*
 * Backs a notes page whose editor runs in an embedded browser, reached through a NotesHttpHandler
 * built once the browser reports ready. OnLoaded loads the notes from the notes service, newest
 * first, and restores a selection. Commands then create, rename, delete, export and share notes,
 * each through sub-dialogs and the service. The SelectedNote setter is the hub: it starts a save
 * of the outgoing note, resets search and refreshes the editor. A debounced find bar sends the
 * filter text to the handler and steps through the matches it reports.
 */
using NeatView.ViewModels;
using NeatView.Extent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using NeatView.Controls;
using NeatView.Controls.TabsControl;
using NeatView.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Services;
using DalmeLio.Models;
using DalmeLio.Models.License;
using DalmeLio.Models.Notes;
using DalmeLio.Requests.Notifications.Misc;
using DalmeLio.Requests.Services;
using DalmeLio.Dialogs.ViewModels.License;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.ViewModels.Settings.PowerTools;
using Views;

namespace DalmeLio.ViewModels.Notes
{
    internal sealed class NotesPageViewModel : DialogViewModel<NotesPageView>
    {
        /// <summary>
        /// Stays null until the browser is ready in OnLoaded, so every editor-facing member checks
        /// it or uses null-conditional calls.
        /// </summary>
        private NotesHttpHandler _notesHttpHandler;

        private NoteViewModel _selectedNote;

        private SettingsNotes _settings;

        private BusyDialogViewModel _busyDialog;
        private bool _isSearchVisible;
        private string _filterText;
        /// <summary>
        /// -1 means no search has run or it was cleared, 0 means a search found nothing, and a
        /// positive value is the match count reported by the handler.
        /// </summary>
        private int _searchMatchCount = -1;
        private int _searchCurrentIndex;

        /// <summary>
        /// Created on first keystroke and reused; stopping and restarting it on each change gives
        /// the debounce.
        /// </summary>
        private DispatcherTimer _searchDebounceTimer;

        public NotesPageViewModel()
        {
        }

        /// <summary>
        /// Only stores the note; OnLoaded later looks up a loaded note with the same Id, so the tab
        /// opens on that note instead of the last-used one.
        /// </summary>
        public NotesPageViewModel(NoteViewModel note)
        {
            _selectedNote = note;
        }

        public override string Title
        {
            get
            {
                if (SelectedNote?.Name != null)
                {
                    return Loc.Get("ViewModels.Notes.NotesPageViewModel.Title.WithName", SelectedNote.Name);
                }

                return Loc.Get("ViewModels.Notes.NotesPageViewModel.Title");
            }
        }

        public override object Icon => FlatIcon.Get("notebook");

        public INotesRequestsService NotesRequestsService { get; set; }

        public ITriggerService TriggerService { get; set; }

        public ISettingsService SettingService { get; set; }

        public ILicensingService LicensingService { get; set; }

        /// <summary>
        /// A new command object is built on every read of this property. The licence is checked
        /// before any dialog opens; without the Notes feature, an upgrade dialog naming the
        /// required tier is shown instead.
        /// </summary>
        public ICommand CreateNewCommand => new DelegateCommand(async delegate
        {
            try
            {
                if (!LicensingService.CanUse(LicenseFeature.Notes))
                {
                    LicenseTier requiredTier = LicensingService.GetRequiredTier(LicenseFeature.Notes);
                    await base.Dialog.SubDialog.ShowDialog(new NotAvailableInThisPlanDialogViewModel(requiredTier, LicenseFeature.Notes).BuildUp().AsTitleDialog(false));
                    return;
                }

                // Category suggestions for the dialog: distinct, null-free and alphabetical, e.g.
                // Work, null, Home, Work gives Home, Work.
                IOrderedEnumerable<string> source = Items.Select(x => x.Category).Where((string x) => x != null).Distinct().OrderBy((string x) => x);
                CreateRenameNoteDialogViewModel dialogViewModel = new CreateRenameNoteDialogViewModel(this, null, source).BuildUp();
                await base.Dialog.SubDialog.ShowDialog(dialogViewModel.AsTitleDialog(true));
                if (dialogViewModel.DialogResult)
                {
                    NoteItem noteItem = await NotesRequestsService.Create(dialogViewModel.ResultName, dialogViewModel.ResultCategory);
                    NoteViewModel noteViewModel = this.ToViewModel(noteItem);
                    this.Items.Add(noteViewModel);
                    // Selecting the new note runs the SelectedNote setter, which starts a save of
                    // the previously selected note before switching.
                    SelectedNote = noteViewModel;
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "Failed to create a note");
                await base.Dialog.SubDialog.ShowDialog(new TextMessageDialogViewModel(exception.Message, MessageBoxButton.OK, MessageBoxImage.Hand));
            }
        });

        public ILogger<NotesPageViewModel> Logger { get; set; }

        public ObservableCollection<NoteViewModel> Items { get; private set; }

        /// <summary>
        /// Lazily read from the settings service on first access and cached, so SettingService must
        /// be assigned before anything touches Settings or SortNotesBy.
        /// </summary>
        public SettingsNotes Settings
        {
            get
            {
                if (_settings != null)
                {
                    return _settings;
                }

                _settings = SettingService.GetSettings<SettingsNotes>();

                return _settings;
            }
        }

        public NotesSortBy SortNotesBy => Settings.SortNotesBy;

        public NoteViewModel SelectedNote
        {
            get { return _selectedNote; }
            set
            {
                if (Equals(value, _selectedNote))
                {
                    return;
                }

                // Not awaited; SaveNoteAsyncSafe reads _selectedNote before its first await, so it
                // saves the outgoing note even though the field is replaced on the next line.
                this.SaveNoteAsyncSafe();

                _selectedNote = value;
                IsNoteDirty = false;
                RaisePropertyChanged();
                RaisePropertyChanged(() => NoteUpdatedTime);
                RaisePropertyChanged(() => Title);
                Application.Current.UpdateWindowTitle();
                // Persists the choice so the next OnLoaded can reselect it when no note was passed
                // to the constructor.
                Settings.LastNoteId = SelectedNote?.Id;
                // Matches belong to the old note's text, so search state is cleared before the
                // editor shows the new note.
                ResetSearch();
                UpdateTab();
                _notesHttpHandler?.FocusBrowser();
            }
        }

        public DateTime? NoteUpdatedTime => _selectedNote?.Updated;

        public bool IsNoteDirty
        {
            get
            {
                return _isDirty;
            }
            private set
            {
                _isDirty = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Sets the flag that OnClosing checks before running a final save.
        /// </summary>
        public void MarkNoteDirty()
        {
            IsNoteDirty = true;
        }

        internal NotesHttpHandler GetBrowserHandler()
        {
            return _notesHttpHandler;
        }

        /// <summary>
        /// Ignores content for any note other than the selected one. It updates the in-memory note
        /// and clears the dirty flag but sends nothing to the notes service, unlike
        /// SaveNoteContent.
        /// </summary>
        internal void UpdateNoteContent(string id, string content)
        {
            if (SelectedNote == null || SelectedNote.Id != id)
            {
                return;
            }

            SelectedNote.Content = content;
            SelectedNote.Updated = DateTime.Now;
            IsNoteDirty = false;
            _notesHttpHandler?.RefreshContent();
            RaisePropertyChanged(() => NoteUpdatedTime);
        }

        internal async Task<bool> TypeIntoEditorAsync(string text)
        {
            if (_notesHttpHandler == null) return false;
            return await _notesHttpHandler.TypeIntoEditorAsync(text);
        }

        /// <summary>
        /// Returns false when the browser handler is not yet created. Otherwise returns true once
        /// the export call completes, without checking that the file was written.
        /// </summary>
        internal async Task<bool> ExportToPdfAsync(string filePath)
        {
            NotesHttpHandler handler = _notesHttpHandler;
            if (handler == null) return false;
            await handler.ExportToPdf(filePath);
            return true;
        }

        /// <summary>
        /// A null argument means the currently selected note. CanRemove enables the command when
        /// either one exists.
        /// </summary>
        public ICommand RemoveCommand => new DelegateCommand<NoteViewModel>(async delegate (NoteViewModel x)
        {
            try
            {
                NoteViewModel noteViewModel = x ?? this.SelectedNote;
                if (noteViewModel == null)
                {
                    return;
                }
                // Captured before the delete, because removal from Items changes what the
                // selection should become.
                bool wasDeletingCurrentlySelectedNote = SelectedNote == noteViewModel;


                DeleteNoteDialogViewModel deleteDialog = (new DeleteNoteDialogViewModel(noteViewModel)).BuildUp();
                await base.Dialog.SubDialog.ShowDialog(deleteDialog.AsTitleDialog(hideMessage: false));
                if (deleteDialog.DialogResult)
                {
                    await this.NotesRequestsService.Delete(noteViewModel.Id);
                    this.Items.Remove(noteViewModel);
                    if (wasDeletingCurrentlySelectedNote)
                    {
                        // After deleting the selected note, the first remaining note is selected.
                        // If the list is now empty a new note is created, so the page keeps a
                        // selection.
                        noteViewModel = this.Items?.FirstOrDefault();

                        if (noteViewModel == null)
                        {
                            await GenerateDemoNote();
                        }
                        else
                        {
                            this.SelectedNote = noteViewModel;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here; no error dialog is shown.
                Logger.LogError(ex, "Failed to remove a note");
            }
        }, CanRemove);

        public ICommand OpenInNewTabCommand => new DelegateCommand<NoteViewModel>(delegate (NoteViewModel x)
        {
            TabsControlManager.Instance.Open(new NotesPageViewModel(x).BuildUp(), this, true);
        });

        /// <summary>
        /// The busy dialog is shown without awaiting so the save-file prompt can open while it is
        /// up. Both the success and error paths close it.
        /// </summary>
        public ICommand ExportToPdfCommand => new DelegateCommand(async delegate
        {
            string outputPath = String.Empty;
            BusyDialogViewModel dialog = new BusyDialogViewModel();
            try
            {
                base.Dialog.SubDialog.ShowDialog(dialog);
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    FileName = SelectedNote.Name,
                    DefaultExt = ".pdf",
                    Filter = "PDF Documents (.pdf)|*.pdf"
                };
                bool? flag = saveFileDialog.ShowDialog();
                if (flag == true)
                {
                    outputPath = saveFileDialog.FileName;
                    await _notesHttpHandler.ExportToPdf(outputPath);
                    // Short pause before checking that the PDF exists, then the file is opened
                    // with its associated application.
                    await Task.Delay(100);
                    if (File.Exists(outputPath))
                    {
                        Process.Start(new ProcessStartInfo(outputPath) { UseShellExecute = true });
                    }
                }

                await dialog.Close(true);
            }
            catch (Exception ex)
            {
                await dialog.Close(true);
                if (!string.IsNullOrEmpty(outputPath))
                {
                    // On failure after a path was chosen, the target folder is opened in Explorer.
                    // If the user cancelled, outputPath stays empty and nothing opens.
                    Process.Start("explorer.exe", new FileInfo(outputPath).Directory.FullName);
                }

                Logger.LogError(ex, "Failed to export the note to PDF");
            }
        }, CanExportToPdf);

        public ICommand RenameCommand => new DelegateCommand<NoteViewModel>(async delegate (NoteViewModel x)
        {
            NoteViewModel noteViewModel = x ?? SelectedNote;
            try
            {
                // Unlike the create dialog, this also drops empty-string categories, e.g. "",
                // Work, null gives only Work.
                IOrderedEnumerable<string> source = Items.Select((NoteViewModel n) => n.Category)
                    .Where((string n) => !string.IsNullOrEmpty(n)).Distinct().OrderBy((string n) => n);
                CreateRenameNoteDialogViewModel renameDialog = new CreateRenameNoteDialogViewModel(this, noteViewModel,
                    source).BuildUp();
                await base.Dialog.SubDialog
                    .ShowDialog(renameDialog.AsTitleDialog(true));
                if (renameDialog.DialogResult)
                {
                    await NotesRequestsService.Rename(noteViewModel.Id, renameDialog.ResultName,
                        renameDialog.ResultCategory);
                    // The local view model is updated only after the service call succeeds, so a
                    // failed rename leaves the displayed name unchanged.
                    noteViewModel.Name = renameDialog.ResultName;
                    noteViewModel.Category = renameDialog.ResultCategory;
                    // Title and window title depend only on the selected note, so they are
                    // refreshed only when the renamed note is the selected one.
                    if (noteViewModel == SelectedNote)
                    {
                        RaisePropertyChanged(() => Title);
                        Application.Current.UpdateWindowTitle();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to rename a note");
                await base.Dialog.SubDialog.ShowDialog(DialogsUtil.Error(null, "Ouch!", "Something went wrong."));
            }
        });

        public ICommand QuickShareCommand => new DelegateCommand(async delegate
        {
            try
            {
                // A fresh random folder under the temp path lets the PDF carry the note's own name
                // without clashing with earlier exports.
                string tempPdfOut = Path.Combine(Path.GetTempPath(), CommonHelper.RandomString(10));
                if (!Directory.Exists(tempPdfOut))
                {
                    Directory.CreateDirectory(tempPdfOut);
                }

                string path = Path.Combine(tempPdfOut, SelectedNote.Name + ".pdf");
                await _notesHttpHandler.ExportToPdf(path);
                var dialog = new QuickShareDialogViewModel(new List<string> { path }).BuildUp();
                await base.Dialog.SubDialog.ShowDialog(dialog.AsTitleDialog(true));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to quick share the note");
            }
        }, CanQuickShare);

        public ICommand ShowSettingsPageCommand => new DelegateCommand(delegate
        {
            TriggerService.Push(new ShowSettingsPageNotification
            {
                Page = typeof(NotesSettingsVm)
            });
        });

        // ---- Find bar properties and commands ----

        public bool IsSearchVisible
        {
            get => _isSearchVisible;
            private set
            {
                if (_isSearchVisible == value) return;
                _isSearchVisible = value;
                RaisePropertyChanged();
            }
        }

        public string FilterText
        {
            get => _filterText;
            set
            {
                if (_filterText == value) return;
                _filterText = value;
                RaisePropertyChanged();
                StartSearchDebounceTimer();
            }
        }

        public int SearchMatchCount
        {
            get => _searchMatchCount;
            private set
            {
                if (_searchMatchCount == value) return;
                _searchMatchCount = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => HasSearchResults);
                RaisePropertyChanged(() => SearchLabel);
            }
        }

        public int SearchCurrentIndex
        {
            get => _searchCurrentIndex;
            private set
            {
                if (_searchCurrentIndex == value) return;
                _searchCurrentIndex = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => SearchLabel);
            }
        }

        /// <summary>
        /// True once any search has run, including one with zero matches, so the label can show a
        /// no-results text. SearchHasResults below requires at least one match and gates
        /// navigation.
        /// </summary>
        public bool HasSearchResults => _searchMatchCount >= 0;

        public string SearchLabel
        {
            get
            {
                // For a positive count the label gets a 1-based position, e.g. index 0 of 3
                // matches passes 1 and 3.
                if (_searchMatchCount == 0)
                    return Loc.Get("ViewModels.Notes.NotesPageViewModel.NoResultsLabel");
                if (_searchMatchCount > 0)
                    return Loc.Get("ViewModels.Notes.NotesPageViewModel.MatchCursor", _searchCurrentIndex + 1, _searchMatchCount);
                return string.Empty;
            }
        }

        public ICommand SearchNextCommand => new DelegateCommand(() => OnSearchNext(), () => SearchHasResults);
        public ICommand SearchPrevCommand => new DelegateCommand(() => OnSearchPrev(), () => SearchHasResults);
        public ICommand ToggleSearchCommand => new DelegateCommand(() => ToggleSearch());

        /// <summary>
        /// Each FilterText change stops and restarts the 600 ms timer, so the search runs only
        /// after typing pauses for that long.
        /// </summary>
        private void StartSearchDebounceTimer()
        {
            if (_searchDebounceTimer == null)
            {
                _searchDebounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
                _searchDebounceTimer.Tick += OnSearchDebounceTimerTick;
            }
            _searchDebounceTimer.Stop();
            _searchDebounceTimer.Start();
        }

        /// <summary>
        /// Stops the timer first so a search runs once per pause instead of every 600 ms.
        /// </summary>
        private async void OnSearchDebounceTimerTick(object s, EventArgs e)
        {
            _searchDebounceTimer.Stop();
            await ExecuteSearch();
        }

        private async Task ExecuteSearch()
        {
            if (_notesHttpHandler == null) return;
            // An empty or null filter clears highlights and returns the count to -1, hiding the
            // label instead of showing no results.
            if (string.IsNullOrEmpty(_filterText))
            {
                _notesHttpHandler.ClearSearch();
                SearchMatchCount = -1;
                SearchCurrentIndex = 0;
                return;
            }
            int count = await _notesHttpHandler.FindInNoteAsync(_filterText);
            SearchMatchCount = count;
            SearchCurrentIndex = 0;
            // Jumps to the first match right away, then asks WPF to re-query CanExecute so the
            // next and previous buttons reflect the new count.
            if (count > 0) _notesHttpHandler.NavigateMatch(0);
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
        }

        private void OnSearchNext()
        {
            if (_searchMatchCount <= 0) return;
            // Wraps forward, e.g. with 3 matches index 2 becomes (2 + 1) % 3 = 0.
            SearchCurrentIndex = (_searchCurrentIndex + 1) % _searchMatchCount;
            _notesHttpHandler?.NavigateMatch(_searchCurrentIndex);
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
        }

        private void OnSearchPrev()
        {
            if (_searchMatchCount <= 0) return;
            // Adding the count before the modulo keeps the result non-negative, e.g. index 0 with
            // 3 matches gives (0 - 1 + 3) % 3 = 2.
            SearchCurrentIndex = (_searchCurrentIndex - 1 + _searchMatchCount) % _searchMatchCount;
            _notesHttpHandler?.NavigateMatch(_searchCurrentIndex);
            GuiUtils.Invoke(CommandManager.InvalidateRequerySuggested, true);
        }

        /// <summary>
        /// Stops any pending debounced search so an old filter cannot run against a newly selected
        /// note.
        /// </summary>
        private void ResetSearch()
        {
            _searchDebounceTimer?.Stop();
            _notesHttpHandler?.ClearSearch();
            SearchMatchCount = -1;
            SearchCurrentIndex = 0;
        }

        /// <summary>
        /// Load order matters: notes are fetched and a note is selected before the browser is
        /// awaited, so the handler created at the end can show the selected note at once.
        /// </summary>
        protected override async Task OnLoaded()
        {
            try
            {
                Settings.PropertyChanged += OnSettingsPropertyChanged;
                var notes = await this.NotesRequestsService.GetAll();
                // Sorted by Updated descending, so the most recently edited note comes first and
                // is the fallback selection.
                Items = new ObservableCollection<NoteViewModel>(notes.OrderByDescending(x => x.Updated).Select(this.ToViewModel));
                RaisePropertyChanged(() => Items);

                // Prefers the Id of a note passed to the constructor, then the stored LastNoteId,
                // then the first note.
                this.SelectedNote =
                    Items.FirstOrDefault((NoteViewModel x) => x.Id == (_selectedNote?.Id ?? Settings.LastNoteId))
                    ?? Items.FirstOrDefault();
                if (this.SelectedNote == null)
                {
                    await this.GenerateDemoNote();
                }

                RaisePropertyChanged(() => SelectedNote);

                this._busyDialog = new BusyDialogViewModel();
                // Shown without awaiting so browser readiness can be awaited while it is up. On
                // success it stays open here and is closed later through CloseBusyDialog.
                base.Dialog.SubDialog.ShowDialog(this._busyDialog);

                bool isDialogReady = await base.Dialog.Browser.WaitAsync();

                // If the browser never becomes ready, the busy dialog is closed and no handler is
                // created, leaving editor features inactive.
                if (!isDialogReady)
                {
                    this._busyDialog?.Close(true);
                    this._busyDialog = null;

                    return;
                }

                var browser = base.Dialog.Browser.GetWpfBrowser();
                _notesHttpHandler = new NotesHttpHandler(browser, this).BuildUp();
                UpdateTab();
            }
            catch (Exception ex)
            {
                this._busyDialog?.Close(true);
                this._busyDialog = null;

                Logger.LogError(ex, "Failed to init the page");
                await base.Dialog.SubDialog.ShowDialog(DialogsUtil.ErrorV2(ex, "Ouch!", "Something went wrong.")
                );
            }
        }

        public void CloseBusyDialog()
        {
            _busyDialog?.Close(true);
            _busyDialog = null;
        }

        /// <summary>
        /// The final save runs only when the dirty flag is set. The browser is disposed last, after
        /// the base closing logic, so the save can still read from the editor.
        /// </summary>
        protected override async Task OnClosing(System.ComponentModel.CancelEventArgs a)
        {
            if (this.IsNoteDirty && this.SelectedNote != null)
            {
                await this.SaveNoteAsyncSafe();
            }

            TriggerService.UnsubscribeFromAll(this);
            await base.OnClosing(a);
            base.Dialog.Browser.Dispose();
        }

        /// <summary>
        /// Reloads from the service but reuses existing view model instances by Id, so bindings and
        /// the selected instance keep their identity. A null result leaves the list untouched.
        /// </summary>
        public async Task RefreshNotesAsync()
        {
            try
            {
                List<NoteItem> notes = await NotesRequestsService.GetAll();
                if (notes == null)
                {
                    return;
                }

                // Grouping by Id means that when several items share an Id, the first one is
                // reused; items without an Id are left out of the lookup.
                Dictionary<string, NoteViewModel> noteLookup = Items == null
                    ? new Dictionary<string, NoteViewModel>()
                    : Items.Where(x => x?.Id != null).GroupBy(x => x.Id).ToDictionary(g => g.Key, g => g.First());
                string selectedId = SelectedNote?.Id;
                Items = new ObservableCollection<NoteViewModel>(notes.OrderByDescending(x => x.Updated).Select(x =>
                    x.Id != null && noteLookup.TryGetValue(x.Id, out NoteViewModel existing)
                        ? ApplyNoteItem(existing, x)
                        : ToViewModel(x)));
                RaisePropertyChanged(() => Items);

                // When the previous Id is still present it is reselected. If it is gone and a note
                // was selected, the selection is left as is; only an empty selection falls back to
                // the first note.
                NoteViewModel selected = selectedId == null ? null : Items.FirstOrDefault(x => x.Id == selectedId);
                if (selected != null)
                {
                    SelectedNote = selected;
                }
                else if (SelectedNote == null)
                {
                    SelectedNote = Items.FirstOrDefault();
                }

                RaisePropertyChanged(() => SelectedNote);
                RaisePropertyChanged(() => Title);
                Application.Current.UpdateWindowTitle();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to refresh the notes");
            }
        }

        /// <summary>
        /// Copies only name, category and starred state, and assigns each only when it differs.
        /// Content and Updated are not copied.
        /// </summary>
        private static NoteViewModel ApplyNoteItem(NoteViewModel target, NoteItem item)
        {
            if (target == null || item == null)
            {
                return target;
            }

            if (!string.Equals(target.Name, item.Name, StringComparison.Ordinal))
            {
                target.Name = item.Name;
            }

            // Null and empty categories count as equal, e.g. null against "" makes no assignment.
            if (!string.Equals(target.Category ?? string.Empty, item.Category ?? string.Empty, StringComparison.Ordinal))
            {
                target.Category = item.Category;
            }

            if (target.IsStarred != item.IsStarred)
            {
                target.IsStarred = item.IsStarred;
            }

            return target;
        }

        /// <summary>
        /// Creates a note with no category through the service, then adds and selects it, which
        /// also triggers the selection side effects.
        /// </summary>
        private async Task GenerateDemoNote()
        {
            NoteItem note = await NotesRequestsService.Create("Models.Notes.NotesProvider.DefaultNote.Name", null);
            var noteViewModel = this.ToViewModel(note);
            this.Items.Add(noteViewModel);
            this.SelectedNote = noteViewModel;
        }

        private bool _isDirty;

        /// <summary>
        /// Every view model gets the requests service so it can call the service itself.
        /// </summary>
        private NoteViewModel ToViewModel(NoteItem x)
        {
            NoteViewModel noteViewModel = new NoteViewModel(x);
            noteViewModel.SetRequestsService(this.NotesRequestsService);
            return noteViewModel;
        }

        private void UpdateTab()
        {
            _notesHttpHandler?.RefreshContent();
        }

        /// <summary>
        /// Async void, so callers cannot await it. Any failure, including one from the service
        /// update, is only logged and leaves the dirty flag as it was.
        /// </summary>
        public async void SaveNoteContent(string content)
        {
            try
            {
                SelectedNote.Content = content;
                SelectedNote.Updated = DateTime.Now;
                await NotesRequestsService.Update(SelectedNote.Id, content);
                IsNoteDirty = false;
                RaisePropertyChanged(() => NoteUpdatedTime);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save the note content");
            }
        }

        /// <summary>
        /// Takes a snapshot of the handler and the note before any await, so a selection change
        /// during the save cannot redirect it to another note.
        /// </summary>
        private async Task SaveNoteAsyncSafe()
        {
            NotesHttpHandler handler = _notesHttpHandler;
            NoteViewModel note = _selectedNote;
            if (handler == null || note == null)
            {
                return;
            }

            try
            {
                // The editor's own dirty state decides whether to save, separate from IsNoteDirty.
                // A null content result skips the update.
                if (!await handler.IsDirtyAsync())
                {
                    return;
                }

                string text = await handler.GetContentAsync();
                if (text != null)
                {
                    note.Content = text;
                    note.Updated = DateTime.Now;
                    await NotesRequestsService.Update(note.Id, text);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save the note");
            }
        }

        private bool CanRemove(NoteViewModel arg)
        {
            return arg != null || SelectedNote != null;
        }

        private bool CanExportToPdf()
        {
            return SelectedNote != null;
        }

        private bool CanQuickShare()
        {
            return SelectedNote != null;
        }

        private bool SearchHasResults => _searchMatchCount > 0;

        /// <summary>
        /// When hiding, FilterText is cleared first, which restarts the debounce timer. ResetSearch
        /// then stops that timer, so no search fires after the bar closes.
        /// </summary>
        private void ToggleSearch()
        {
            IsSearchVisible = !IsSearchVisible;
            if (!_isSearchVisible)
            {
                FilterText = null;
                ResetSearch();
                _notesHttpHandler?.FocusBrowser();
            }
        }

        /// <summary>
        /// Forwards only sort-order changes, so views bound to SortNotesBy update when the setting
        /// changes elsewhere.
        /// </summary>
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.SortNotesBy))
            {
                RaisePropertyChanged(() => SortNotesBy);
            }
        }
    }
}
