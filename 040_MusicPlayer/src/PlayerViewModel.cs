using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using GalaSoft.MvvmLight;
using MusicPlayer;
using MusicPlayer.Models;
using MusicPlayer.PlayerCore;
using MusicPlayer.View;
using MusicPlayer.ViewModels;
using NeatView.Misc;
using DalmeLio.Apps;
using DalmeLio.Browser.Misc;

internal sealed partial class PlayerViewModel : ViewModelBase, IKeyDownHandler {
    private readonly MusicPlayer.App _app;
    private TrackViewModel _currentFile;
    private PlayerView _playerView;
    private MainAudioPlayer _player;
    private bool _isListVisible;
    private bool _isLoopEnabled;
    private bool _isShuffle;
    private double _volume;
    private double _prevVolume;
    private bool _isLoaded;
    private CancellationTokenSource _cts;
    private ObservableCollection<TrackViewModel> _items;
    private DalmeLio.Core.Base.ISettingsService _seettingsService;
    private readonly Random _random = new Random();
    /// <summary>
    /// -1 means there is no current track, or it is not in Items.
    /// </summary>
    private int _currentIndex = -1; // Индекс текущего трека в Items
    /// <summary>
    /// Holds "AccountId:ID" keys of tracks already played in the current shuffle round. It is used
    /// only while shuffle is on.
    /// </summary>
    private readonly HashSet<string> _playedKeysInCycle = new HashSet<string>(); // Сет для хранения воспроизведённых треков в текущем цикле

    public PlayerViewModel(MusicPlayer.App app, PlayerView playerView) {
        _app = app;
        _playerView = playerView;
    }

    public System.Windows.Input.ICommand LoadedCommand => new DelegateCommand<RoutedEventArgs>(OnLoaded);
    public System.Windows.Input.ICommand CloseCommand => new DelegateCommand(OnClose);
    public System.Windows.Input.ICommand PlayCommand => new DelegateCommand<TrackViewModel>(OnPlay);
    public System.Windows.Input.ICommand ToggleVolumeCommand => new DelegateCommand(OnToggleVolume);
    public System.Windows.Input.ICommand NextTrackCommand => new DelegateCommand(OnNextTrack, CanExecuteNext);
    public System.Windows.Input.ICommand PreviousTrackCommand => new DelegateCommand(OnPreviousTrack, CanExecutePrevious);
    public System.Windows.Input.ICommand PauseCommand => new DelegateCommand(OnPause);
    public System.Windows.Input.ICommand CloseOrExitFullScreenCommand => new DelegateCommand(OnCloseOrExitFullScreen);
    
    public ObservableCollection<TrackViewModel> Items {
        get => _items;
        private set => _items = value;

    }
    
    public DalmeLio.Core.Base.ISettingsService SettingsService {
        get => _seettingsService;
        set => _seettingsService = value;
    }


    public TrackViewModel CurrentFile {
        get => _currentFile;
        // Clears the flags on the outgoing track before switching, so at most one item is marked
        // current or playing.
        private set {
            if (_currentFile != null) {
                _currentFile.IsCurrent = false;
                _currentFile.IsPlaying = false;
            }

            _currentFile = value;
            // Runs before the change notification and requery, so the next/previous checks read
            // the new index.
            UpdateCurrentIndex();

            RaisePropertyChanged(() => CurrentFile);
            
            if (_currentFile != null) {
                _currentFile.IsCurrent = true; 
            }

            CommandManager.InvalidateRequerySuggested();
        }
    }


    public bool IsListVisible {
        get => _isListVisible;
        set {
            if (value == _isListVisible) return;
            _isListVisible = value;
            RaisePropertyChanged(nameof(IsListVisible));
        }
    }
    
    public bool IsLoopEnabled {
        get => _isLoopEnabled;
        set {
            if (value == _isLoopEnabled) return;
            _isLoopEnabled = value;
            RaisePropertyChanged(nameof(IsLoopEnabled));
            SettingsService.GetSettings<SettingsMusicPlayer>().IsLoop = value;
            CommandManager.InvalidateRequerySuggested();
        }
    }
    
    public bool IsShuffle {
        get => _isShuffle;
        set {
            if (value == _isShuffle) return;
            _isShuffle = value;
            
            // Turning shuffle off drops the round. Turning it on starts the round with the current
            // track, so that track is not drawn again at once.
            if (!value) {
                _playedKeysInCycle.Clear(); 
            } else {
                ActualizeCurrentFileInPlayedKeys();
            }
            
            SettingsService.GetSettings<SettingsMusicPlayer>().IsShuffle= value;
            RaisePropertyChanged(nameof(IsShuffle));
            CommandManager.InvalidateRequerySuggested();
        }
    }


    public double Volume {
        get => _volume;
        set {
            if(value.Equals(_volume)) return;
            _volume = value;
            
            // Player may not exist yet. The value is still stored in settings and can be applied
            // later.
            if (Player != null) Player.Volume = (float) value;

            SettingsService.GetSettings<SettingsMusicPlayer>().Volume = value;
            RaisePropertyChanged(nameof(Volume));
        }
    }

    public MainAudioPlayer Player {
        get => _player;
        private set {
            _player = value;
            RaisePropertyChanged(nameof(Player));
        }
    }
    
    // ПОЛУЧАЕМ ИНДЕКС СЕЙЧАС ВОСПРОИЗВОДИМОГО ТРЕКА В ITEMS
    private void UpdateCurrentIndex() {
        if (CurrentFile == null || Items == null) {
            _currentIndex = -1;
            return;
        }

        // Matches on ID and AccountId together, because the same ID can occur under different
        // accounts. Gives -1 if there is no match.
        _currentIndex = Items.ToList().FindIndex(f =>
            f.ID == CurrentFile.ID &&
            f.AccountId == CurrentFile.AccountId);
    }


    private string GetTrackKey(TrackViewModel track) {
        // Same identity as UpdateCurrentIndex. For example, AccountId 3 and ID "a.mp3" give
        // "3:a.mp3".
        return $"{track.AccountId}:{track.ID}";
    }

    //ДОБАВЛЕНИЕ ТЕКУЩЕГО ТРЕКА В РАЗОГРАННЫЕ В ТЕКУЩЕМ "КРУГЕ ВОСПРОИЗВЕДЕНИЯ"
    private void ActualizeCurrentFileInPlayedKeys()
    {
        // Adds only while shuffle is on, so the set stays empty in linear mode.
        if(CurrentFile != null && IsShuffle)
            _playedKeysInCycle.Add(GetTrackKey(CurrentFile));
            
    }
    
    // ОЧИСТИТЬ СЕТ РАЗОГРАННЫХ В ТЕКУЩЕМ "КРУГЕ ВОСПРОИЗВЕДЕНИЯ" С УЧЕТОМ ИЗМЕНЕНИЙ В ПЛЕЙЛИСТЕ
    private void CleanupPlayedKeys() {
        // Если не shuffle, то список и не нужен 
        if (!IsShuffle || Items == null) return;

        // Построить множество ключей всех текущих треков
        var currentKeys = Items.Select(GetTrackKey).ToHashSet();
            
        // Удалить из _playedKeysInCycle все, чьё значение не входит в currentKeys
        _playedKeysInCycle.RemoveWhere(k => !currentKeys.Contains(k));
    }
    
    // ПОЛУЧИТЬ ТРЕК ДЛЯ СЛЕДУЮЩЕГО ВОСПРОИЗВЕДЕНИЯ
    private TrackViewModel GetTracToViewForShuffle()
    {
        if (Items == null || Items.Count == 0)
            return null;
        
        // Очистить список пред. проигранных если треки сменились
        CleanupPlayedKeys();           

        // Выбрать треки, которые ещё не проигрывались в текущем "круге воспроизведения"
        var unplayed = Items.Where(track => !_playedKeysInCycle.Contains(GetTrackKey(track)) ).ToList();

        // Если svой цикл воспроизведения по кругу завершён
        if (unplayed.Count == 0) {
            // Если включен повтор, начинаем новый цикл: очищаем множество
            if (IsLoopEnabled) {
                // Очищаем множество в конце цикла, чтобы не дамли ничего накопится и следующий цикл начался сразу с 1го трека, и чтобы не зависло на текущем (последнем) треке после проигрывания)
                _playedKeysInCycle.Clear();
                // The new round starts with the current track already marked, so a fresh round
                // never picks the track that just finished.
                ActualizeCurrentFileInPlayedKeys();

               
                // Повторно выбираем треки, которые не проигрывались в новом цикле воспроизведения
                unplayed = Items.Where(track =>
                     !_playedKeysInCycle.Contains(GetTrackKey(track))) // перемешанный круг воспроизведения завершён
                .ToList();
            }
            else {
                // При отключённом повторе дальнейшее воспроизведения не возможно
                return null;
            }
        }
        
        // Выбираем из непроигранных или повторного дополнительного круга - если он был
        if (unplayed.Count > 0) {
            // Uniform draw among the unplayed tracks. With 4 unplayed, idx is 0..3.
            int idx = _random.Next(unplayed.Count);
            return unplayed[idx];
        }
        
        // Фолбик если что то пошло не так при выборе
        return null;
    }
    
    // ПОЛУЧИТЬ ТРЕК ДЛЯ ПРЕДЫДУЩЕГО ВОСПРОИЗВЕДЕНИЯ
    private TrackViewModel GetPreviousTrack() {
        if (Items == null || Items.Count == 0)
            return null;
        
        // Очистить список пред. проигранных если треки сменились
        CleanupPlayedKeys();  

        // Выбрать треки, которые ещё НЕ воспроизводились в текущем круге
        var unplayed = Items.Where(t => !_playedKeysInCycle.Contains(GetTrackKey(t)))
            .ToList();

        // Если же текущий "круг воспроизведения" завершен, берём случайный трек из всего списка
        if (unplayed.Count == 0) {
            if (IsLoopEnabled) {
                // Both branches pick uniformly from the whole list, so the result can be the
                // current track.
                int loopIdx = _random.Next(Items.Count);
                return Items[loopIdx];
            }
            int anyIdx = _random.Next(Items.Count);
            return Items[anyIdx];
        }
        
        // Берём случайный из неиспользованных
        int idx = _random.Next(unplayed.Count);
        return unplayed[idx];
    }
    
    // ПРИВЕДЕНИЕ ПУТИ/ССЫЛКИ НА РЕСУРС В ВИД ДЛЯ ВОСПРОИЗВЕДЕНИЯ
    private string GetFilePath(TrackViewModel currentFile) {
        // Tracks with AccountId 1000 carry a playable location in ID itself. All others are built
        // from the app's base URL and the encoded name.
        if(currentFile.AccountId == 1000)
            return currentFile.ID;
        return ((AppBase)_app).BaseUrl + ResourceStrings.DecodeString(-427412498) + StringExtenders.UpperCaseUrlEncode(currentFile.Name);
    }


    /// <summary>
    /// Only when the app was not opened from recent files and got exactly one file does it rebuild
    /// the list from the browsed folder's supported non-directory items.
    /// </summary>
    private void OnLoaded() {
        //first time actions only
        if(!((AppBase)_app).CalledFromRecentFiles && ((AppBase)_app).Files.Count==1){
            ((AppBase)_app).Files.Clear();
            foreach (var browserItem in _app.Browser.Content.Items) {
                if (!browserItem.IsDirectory) {
                    var extension = browserItem.FileExtension ?? string.Empty;
                    if (MusicPlayer.Helper.IsExtensionSupported(extension)) {
                        ((AppBase)_app).Files.Add(browserItem.Model);
                    }
                }
            }
        }

        // Index is 1-based for display. Items[0] gets Index 1.
        Items = new ObservableCollection<TrackViewModel>(((AppBase)_app).Files.Select(f => new TrackViewModel(f)));
        for (var i=0; i<Items.Count(); i++) {
            Items[i].Index = i + 1;
        }

        // Drops played keys of tracks no longer in the list.
        CleanupPlayedKeys();

        RaisePropertyChanged(() => Items);
    }

    private async void OnLoaded(RoutedEventArgs args) {
        
    }
    
    private void OnClose() {
        // Does nothing unless _isLoaded is set.
        if (!_isLoaded) return;

        // Cancels and disposes any pending load before the player is stopped and disposed, so a
        // load that finishes late does not start playback.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
        Player?.Stop();
        Player?.Dispose();
        _app.Close();
    }
    
    
    private void OnPlay(TrackViewModel currentFile) {

        if (currentFile != null) {
            _ = PlayTrack(currentFile);
        }
        else {
            //we force to play existing player
            Player.StartPlayback();
            if(CurrentFile!=null)
                CurrentFile.IsPlaying = true;
        }
    }

    private async Task PlayTrack(TrackViewModel currentFile) {
        if (currentFile == null) return;

        // Отменяем предыдущее воспроизведение, если оно ещё идёт
        _cts?.Cancel();
        _cts?.Dispose();
        var cts = new CancellationTokenSource();
        _cts = cts;

        // The track is marked current before loading, so the list highlights it at once.
        CurrentFile = currentFile;

        try {
            // Запускаем тяжёлую операцию на фоне, передаём токен отмены
            var path = GetFilePath(currentFile);
            // Loading runs off the UI thread. The token only stops Task.Run from starting, not a
            // Play call that is already running.
            await Task.Run(() => Player.PrepareFile(path), cts.Token);

            // Вернулись, проверяем не запросили ли ручкой и отменили
            if(cts.IsCancellationRequested) return;
            
            Player.StartPlayback();
            currentFile.IsPlaying = true;
            
        }
        catch (OperationCanceledException) {
            // Операция отменена, можно просто пропустить
        }
        catch (Exception ex) {
            // Errors from a superseded load are not shown.
            if (cts.IsCancellationRequested) return;
            _playerView?.SettingsOverlay?.ShowDialog(DialogsUtil.ErrorV2(ex, Loc.Get("unable_to_open_this_media_or_weblink"), "Media"), false, null, true, false, default(Thickness));
            // Сбрасываем флаг IsPlaying у этого трека
            if (CurrentFile == currentFile) {
                currentFile.IsPlaying = false;
            }
        }
    }
    
    private void OnPause() {
        _player?.Pause();
        if (CurrentFile != null)
            CurrentFile.IsPlaying = false;
       
    }
    
    private bool CanExecuteNext() {
        if (Items == null || Items.Count == 0)
            return false;
        // With a single track, next means replaying it, which is allowed only with loop.
        if (Items.Count == 1)
            // Если всего один трек: можно включать next только, если Loop
            return IsLoopEnabled;
        if (IsShuffle) {
            if (!IsLoopEnabled) {
                // Without loop, next is possible only while some track in the round is unplayed.
                // The played set is pruned first so removed tracks do not block it.
                CleanupPlayedKeys();
                var unplayedAny = Items.Where(t => !_playedKeysInCycle.Contains(GetTrackKey(t))).ToList();
                return unplayedAny.Count > 0;
            }
            return Items.Count > 1;
        }
        // В обычном режиме можно переключать,
        // если не последний или есть Loop
        return (_currentIndex < Items.Count - 1) || IsLoopEnabled;
        
    }
    
    private void OnNextTrack() {
        if (Items == null || Items.Count == 0)
            return;

        TrackViewModel next = null;
        // A single track restarts only with loop. Otherwise nothing happens.
        if (Items.Count == 1) {
            if (IsLoopEnabled) {
                next = Items[0];
                _ = PlayTrack(next);
            }
            
            return;
        }
        
        if (IsShuffle) {
            ActualizeCurrentFileInPlayedKeys();
            next = GetTracToViewForShuffle();
        }
        else {
            if (_currentIndex < Items.Count - 1) {
                next = Items[_currentIndex + 1];
            }
            else if (IsLoopEnabled) {
                next = Items[0];
            }
        }

        if (next != null) {
            // The track being left is marked as played before the switch, since CurrentFile still
            // points to it here.
            ActualizeCurrentFileInPlayedKeys();
            _ = PlayTrack(next);
        }
    }

    private void OnPreviousTrack() {
        if (Items == null || Items.Count == 0)
            return;

        TrackViewModel prev = null;
        
        if (Items.Count == 1) {
            if (IsLoopEnabled) {
                prev = Items[0];
                _ = PlayTrack(prev);
            }
            
            return;
        }
        
        if (IsShuffle) {
            prev = GetPreviousTrack();
        }
        else {
            if (_currentIndex > 0) {
                prev = Items[_currentIndex - 1];
            }
            else if (IsLoopEnabled) {
                // With loop, going back from the first track wraps to the last.
                prev = Items[Items.Count - 1];
            }
        }

        if (prev != null) {
            ActualizeCurrentFileInPlayedKeys();
            _ = PlayTrack(prev);
        }
    }

    private bool CanExecutePrevious() {
        if (Items == null || Items.Count == 0)
            return false;
         // Если всего один трек: можно включать next только, если Loop
        if(Items.Count == 1)
            return IsLoopEnabled;
        // Shuffle previous is a random pick, not history, so it needs only two or more tracks.
        if (IsShuffle) {
            // В shuffle-режиме можно всегда идти «назад», если есть хотя бы два трека
            return Items.Count > 1;
        }
        // В обычном режиме, если не первый или есть повтор - то разрешаем
        return (_currentIndex > 0) || IsLoopEnabled;
        
    }


    public void OnKeyDown(object sender, KeyEventArgs e) {
        if (e.Key == Key.Escape)
            CloseOrExitFullScreenCommand.Execute(null);
        else if (e.Key == Key.Right)
            Player.Forward(10);
        else if (e.Key == Key.Left)
            Player.Rewind(10);
        else if (e.Key == Key.Space) {
            // Space toggles: it pauses if playing, otherwise resumes the existing player.
            if (Player.IsPlaying)
                OnPause();
            else
                OnPlay(null);
        }
    }

    private void OnCloseOrExitFullScreen() {
        OnClose();
    }


    private void OnToggleVolume() {
        // Muting stores the level. Unmuting restores it, or uses 50 when nothing above 0 was
        // stored.
        if (Volume > 0) {
            _prevVolume = Volume;
            Volume = 0;
        }
        else if (_prevVolume > 0) {
            Volume = _prevVolume;
        }
        else {
            Volume = 50;
        }
    }
    
    /// <summary>
    /// Call this after the list changes, so the played set, the index and the command states match
    /// the new Items.
    /// </summary>
    public void RefreshState() {
        // Вызываем при смене элемента списка в VM, если список изменился
        // чистим список уже воспроизведённых и ищем новый текущий трек из списка для переключения 
        // при клике по элементу списка
        CleanupPlayedKeys();           
        UpdateCurrentIndex();
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Runs when playback ends. The current item's flag is cleared first, so the next track's flag
    /// is set on a clean state.
    /// </summary>
    private void Player_OnStopped(object sender, System.EventArgs e) {
        // Штатная остановка, когда песня запустилась и доиграла до конца без ошибок.
        if (CurrentFile != null) {
            CurrentFile.IsPlaying = false;
        }
        // With one track, loop replays it. Otherwise the player is stopped.
        if (Items != null && Items.Count == 1) {
            // Один трек в списке
            if (IsLoopEnabled) {
                // Если Loop - повторяем
                _ = PlayTrack(CurrentFile);
            }
            else {
                // иначе остовляем.
                _player?.Stop();
            }
        }
        else if (CanExecuteNext()) {
            // дошли до сюда - список         
            OnNextTrack();    
        }
        // Если ни следующего, ни Loop, то останавливаем
        else {
            if (!IsLoopEnabled) {
                _player?.Stop();
            }
        }
      
    }

    private void Player_OnErrorOccurred(object sender, Exception ex) {
        // The error is shown via GuiUtils.Invoke, so the dialog is built on the UI thread.
        GuiUtils.Invoke(() => ShowPlaybackError(ex), true);
    }
}
