/*
 * Backs a WPF video player view: it binds playback state (elapsed and total time, volume, mute,
 * pause, buffering, speed, fullscreen, error text) and exposes commands that key presses, mouse
 * clicks and the wheel drive. OnLoaded runs once to take the Player control, read the saved
 * volume, load the playlist and wire MediaElement events before starting playback. During playback
 * a timer copies the media position into the seek slider, and the slider's ValueChanged handler
 * turns that into ElapsedTime text, so the slider value is in seconds throughout. Playlist moves
 * go through HandleItemPlay, which resets the per-item state and re-raises VideoUrl so the view
 * can load the next source. Failed media either shows an error or offers a codec registry change
 * through an elevated process, then closes the app.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ani = System.Windows.Media.Animation;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using NeatView;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using DalmeLio.Apps;
using DalmeLio.Apps.Settings;
using DalmeLio.Core;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Models;
using System.Globalization;
using DalmeLio.Browser.Item;
using Media = System.Windows.Controls.MediaElement;
using System.Windows.Threading;
using VideoPlayer;

sealed partial class VideoPlaybackViewModel : ViewModelBase, IKeyDownHandler
{
    /// <summary>
    /// m_view is the control passed to the constructor and is used for settings, the cursor and
    /// dialogs; m_player is the control taken from the Loaded event and stays null until OnLoaded
    /// runs.
    /// </summary>
    readonly VideoPlayer.App m_app;
    readonly Player m_view;
    /// <summary>
    /// Hides the cursor after a period without mouse movement; OnMouseMove restarts it on each
    /// move.
    /// </summary>
    readonly DispatcherTimer m_cursorHideTimer = new DispatcherTimer();
    /// <summary>
    /// Despite its name, this timer only copies the media position into the seek slider on each
    /// tick; Pause stops it and Play and HandleItemPlay start it again.
    /// </summary>
    readonly DispatcherTimer m_movieStopTimer = new DispatcherTimer();
    /// <summary>
    /// Collects mouse clicks so that one or two clicks within its interval are handled together on
    /// its Tick.
    /// </summary>
    readonly DispatcherTimer m_doubleClickTimer;
    int m_clickCount;
    string m_elapsedTime;
    /// <summary>
    /// True while the cursor is shown; HideCursorOnTick clears it and OnMouseMove sets it again.
    /// </summary>
    bool m_isMoveVisible = true;
    bool m_isMuted;
    bool m_isPaused;
    Media m_media;
    Storyboard m_showStoryboard;
    string m_timeFormat;
    string m_totalTimeStr;
    Player m_player;
    string m_errorMessage;
    TimeSpan m_totalTime;
    FileEntryBase m_file;
    bool m_showCloseButton;

    public VideoPlaybackViewModel(VideoPlayer.App app, Player view)
    {
        m_app = app;
        m_view = view;
        m_file = app.File;

        // All three intervals are parsed from strings, so a malformed string makes TimeSpan.Parse
        // throw here and the view model is never built.
        m_cursorHideTimer.Interval = TimeSpan.Parse(StringDecryptor.GetString(689388091));
        m_cursorHideTimer.Tick += HideCursorOnTick;
        m_cursorHideTimer.Start();

        m_movieStopTimer.Interval = TimeSpan.Parse(StringDecryptor.GetString(689388047));
        m_movieStopTimer.Tick += MovieStopTimerOnTick;
        m_movieStopTimer.Start();

        ShowCloseButton = app.Browser != null;

        // Created stopped, unlike the two timers above; OnMouseClick starts it on the first click.
        m_doubleClickTimer = new DispatcherTimer
        {
            Interval = TimeSpan.Parse(StringDecryptor.GetString(689388062))
        };
        m_doubleClickTimer.Tick += OnClickTimerTick;
    }

    public double VolumeLevel
    {
        // Muting keeps m_volume untouched and only reports 0, so unmuting brings the old level
        // back.
        get => m_isMuted ? 0 : m_volume;
        set
        {
            // Any volume change also ends mute, so the wheel or arrow keys unmute the player.
            if (m_isMuted) m_isMuted = false;
            m_volume = value;
            var settings = m_view?.SettingsService?.GetSettings<SettingsApps>();
            // The new level is written back to the settings, and LoadSettings reads it again on
            // the next load.
            if (settings != null) settings.VideoVolume = value;
            RaisePropertyChanged(() => VolumeLevel);
        }
    }

    double m_volume = 0.75;

    /// <summary>
    /// Steps for CyclePlaybackSpeedCommand; m_playbackSpeedIndex must stay between 0 and 5.
    /// </summary>
    static readonly double[] m_playbackSpeeds = { 0.5, 0.75, 1.0, 1.25, 1.5, 2.0 };
    int m_playbackSpeedIndex = 2; // Default: normal (1.0x) speed

    List<FileEntryBase> m_files;
    /// <summary>
    /// -1 means no current playlist position, either before a file is played or when the played
    /// file is not in m_files; both Next and Previous then report false.
    /// </summary>
    int m_currentIndex = -1;

    public bool ShowCloseButton
    {
        get => m_showCloseButton;
        private set => m_showCloseButton = value;
    }

    public bool HasPlaylist => m_files != null && m_files.Count > 1;

    public double PlaybackSpeed => m_playbackSpeeds[m_playbackSpeedIndex];

    public string PlaybackSpeedStr => PlaybackSpeed.ToString(StringDecryptor.GetString(689388049), CultureInfo.InvariantCulture) + StringDecryptor.GetString(689388132);

    public string ErrorMessage
    {
        get => m_errorMessage;
        set
        {
            if (value == m_errorMessage) return;
            m_errorMessage = value;
            RaisePropertyChanged();
        }
    }

    public bool IsPaused
    {
        get => m_isPaused;
        private set
        {
            m_isPaused = value;
            RaisePropertyChanged(() => IsPaused);
        }
    }

    /// <summary>
    /// The slider Maximum is the duration in seconds, so this checks for a slider value within half
    /// a second of the end.
    /// </summary>
    bool IsAtEnd()
    {
        // Positions within half a second of the maximum count as the end
        return Math.Abs(m_player.seekProgressBar.Value - m_player.seekProgressBar.Maximum) < 0.5;
    }

    public string ElapsedTime
    {
        get => m_elapsedTime;
        set
        {
            m_elapsedTime = value;
            RaisePropertyChanged(() => ElapsedTime);
        }
    }

    public string TotalTimeStr
    {
        get => m_totalTimeStr;
        set
        {
            m_totalTimeStr = value;
            RaisePropertyChanged(() => TotalTimeStr);
        }
    }

    public TimeSpan TotalTime
    {
        get => m_totalTime;
        set
        {
            if (value.Equals(m_totalTime)) return;
            m_totalTime = value;
            RaisePropertyChanged();
        }
    }

    bool m_isFullScreenMode;

    public bool IsFullScreenMode
    {
        get => m_isFullScreenMode;
        set
        {
            m_isFullScreenMode = value;
            RaisePropertyChanged(() => IsFullScreenMode);
        }
    }

    bool m_isBuffering = true;

    public bool IsBuffering
    {
        get => m_isBuffering;
        set
        {
            if (m_isBuffering == value) return;
            m_isBuffering = value;
            // The cursor change goes through GuiUtils.Invoke, because buffering events and
            // playback handlers can set this property.
            GuiUtils.Invoke(() => m_view.Cursor = m_isBuffering ? System.Windows.Input.Cursors.AppStarting : System.Windows.Input.Cursors.Arrow, true);
            RaisePropertyChanged(() => IsBuffering);
        }
    }

    public string VideoUrl
    {
        get
        {
            // Files with account id 1000 use their ID as the source directly; all others get a URL
            // built from BaseUrl, a fixed path segment and the file name, encoded by
            // UpperCaseUrlEncode.
            if (File.AccountId == 1000)
            {
                return File.ID;
            }

            return $"{m_app.BaseUrl}{StringDecryptor.GetString(689388123)}{File.Name.UpperCaseUrlEncode()}";
        }
    }

    /// <summary>
    /// The file set by HandleItemPlay wins; the app's file is used only while m_file is null.
    /// </summary>
    public FileEntryBase File => m_file ?? m_app.File;

    /// <summary>
    /// Each get builds a new DelegateCommand, so OnKeyDown runs a fresh instance of these commands
    /// on every key press.
    /// </summary>
    public ICommand CloseCommand => new DelegateCommand(Terminate);

    public ICommand MouseWheelCommand => new DelegateCommand<MouseWheelEventArgs>(OnMouseWheel);

    public ICommand CloseOrExitFullScreenCommand => new DelegateCommand(HandleClose);

    public ICommand LoadedCommand => new DelegateCommand<System.Windows.RoutedEventArgs>(OnLoaded);
    public ICommand PlayPauseCommand => new DelegateCommand(PlayOrPause);

    public ICommand VolumeUpCommand => new DelegateCommand(() =>
      {
          if (VolumeLevel < 1) VolumeLevel += 0.1;
      });

    public ICommand VolumeDownCommand => new DelegateCommand(() =>
      {
          if (VolumeLevel > 0) VolumeLevel -= 0.1;
      });

    public ICommand ForwardCommand => new DelegateCommand(() =>
      {
          // CanPause is used as the test for media that supports seeking; without it the position
          // is left alone.
          if (!m_media.CanPause) return;
          var time = m_media.Position + TimeSpan.FromSeconds(10);
          // Clamps to the end; for example 1:55 + 10 s on a 2:00 clip gives 2:05, which becomes
          // 2:00.
          m_media.Position = time < m_media.NaturalDuration.TimeSpan ? time : m_media.NaturalDuration.TimeSpan;
      });

    public ICommand RewindCommand => new DelegateCommand(() =>
      {
          if (!m_media.CanPause) return;
          var time = m_media.Position - TimeSpan.FromSeconds(10);
          // Clamps to the start; for example 0:04 - 10 s gives -0:06, which becomes 0:00.
          m_media.Position = time > TimeSpan.Zero ? time : TimeSpan.Zero;
      });

    public ICommand MuteUnmuteCommand => new DelegateCommand<MouseWheelEventArgs>(OnMuteUnmute);

    public ICommand MouseMoveCommand => new DelegateCommand<MouseEventArgs>(OnMouseMove);

    public ICommand ToggleFullscreenCommand => new DelegateCommand(() =>
    {
        SetFullScreen(!IsFullScreenMode);
    });

    /// <summary>
    /// The second delegate is the CanExecute test; HandleItemPlay calls InvalidateRequerySuggested
    /// so bound buttons check it again after each move.
    /// </summary>
    public ICommand NextCommand => new DelegateCommand(NextInPlaylist, HasNextInPlaylist);
    public ICommand PreviousCommand => new DelegateCommand(PreviousInPlaylist, HasPreviousInPlaylist);
    public ICommand CyclePlaybackSpeedCommand => new DelegateCommand(CyclePlaybackSpeed);

    void OnClickTimerTick(object sender, EventArgs e)
    {
        // Runs once per click burst; three or more clicks do nothing, and the count is reset
        // either way.
        m_doubleClickTimer.Stop();
        if (m_clickCount == 1)
        {
            OnSingleClick();
        }
        else if (m_clickCount == 2)
        {
            OnDoubleClick();
        }

        m_clickCount = 0;
    }

    void HideCursorOnTick(object sender, EventArgs e)
    {
        // While buffering, the cursor stays visible because IsBuffering shows the busy cursor.
        if (IsBuffering) return;

        if (m_isMoveVisible)
        {
            m_player.bufferingGrid.BeginAnimation(UIElement.OpacityProperty, new Ani.DoubleAnimation(0d, new Duration(TimeSpan.Parse(StringDecryptor.GetString(689388460)))));
            m_player.Cursor = System.Windows.Input.Cursors.None;
            m_isMoveVisible = false;
        }
    }

    void OnLoaded(System.Windows.RoutedEventArgs e)
    {
        // Loaded can fire more than once; without this guard the event handlers would be attached
        // again and each event would run twice.
        if (m_player != null)
            return;
        m_player = (Player)e.Source;
        m_player.Focus();
        m_media = m_player.mediaElement;
        // The saved volume is read before HookupPlayerEvents starts playback, so the clip does not
        // begin at the default level.
        LoadSettings(); // assign volume from setting
        LoadPlaylist();
        HookupPlayerEvents();
    }

    void HookupPlayerEvents()
    {
        // Setup sequence:
        // playback progressbar
        m_player.seekProgressBar.ValueChanged += OnMediaSliderValueChanged;

        // Play & stop
        m_media.MouseLeftButtonDown += OnMouseClick;

        // Buffering indicator
        m_media.BufferingStarted += TurnOnBufferingIndicator;
        m_media.BufferingEnded += OnMediaOpenedOrBuffering;

        // Video length & start playing
        m_media.MediaOpened += OnMediaOpenedAfterBuffering;
        m_media.MediaFailed += OnMediaFailed;

        // Playlist advance on media end
        m_media.MediaEnded += OnMediaEnded;
        // Play is called only after MediaOpened and MediaFailed are attached, so the handlers that
        // set the duration or report a failure cannot be missed.
        m_media.Play();

        // Mouse click 
        m_player.seekProgressBar.MouseDown += OnMediaSliderMouseDown;

        // Controls overlay
        m_showStoryboard = (Storyboard)m_player.FindResource(StringDecryptor.GetString(689388332));
        // OnFadeCompleted pushes the controls back behind the video once this storyboard ends.
        m_showStoryboard.Completed += OnFadeCompleted;
        m_showStoryboard.SetValue(Storyboard.TargetProperty, m_player.controlsGrid);
    }

    void HandleItemPlay(FileEntryBase file)
    {
        if (file == null) return;

        m_file = file;
        // IndexOf gives -1 for a file not in the list, and a null list also gives -1; both turn
        // off the Next and Previous commands.
        m_currentIndex = m_files?.IndexOf(file) ?? -1;
        ErrorMessage = null;
        IsBuffering = true;

        // slider
        m_player.seekProgressBar.Value = 0;

        var ts = TimeSpan.Zero;
        // m_timeFormat is still null before the first MediaOpened, so the format from
        // StringDecryptor is used as the fallback.
        ElapsedTime = ts.ToString(m_timeFormat ?? StringDecryptor.GetString(689388478));

        // Raising VideoUrl lets the view swap the media source; Play is then called on the
        // MediaElement for the new item.
        RaisePropertyChanged(() => VideoUrl);
        RaisePropertyChanged(() => File);
        IsPaused = false;
        m_movieStopTimer.Start();
        m_media.Play();
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// For a playlist of 3 files, index 1 has a next item and index 2 does not, because 2 &lt; 3 -
    /// 1 is false.
    /// </summary>
    bool HasNextInPlaylist() => m_files != null && m_currentIndex >= 0 && m_currentIndex < m_files.Count - 1;

    bool HasPreviousInPlaylist() => m_files != null && m_currentIndex > 0;

    void NextInPlaylist()
    {
        if (!HasNextInPlaylist()) return;

        HandleItemPlay(m_files[m_currentIndex + 1]);
    }

    void PreviousInPlaylist()
    {
        if (!HasPreviousInPlaylist()) return;

        HandleItemPlay(m_files[m_currentIndex - 1]);
    }

    void CyclePlaybackSpeed()
    {
        // The index wraps around; from index 5 (2.0x) it becomes (5 + 1) % 6 = 0, which is 0.5x.
        m_playbackSpeedIndex = (m_playbackSpeedIndex + 1) % m_playbackSpeeds.Length;

        // Before OnLoaded the media is null, so only the index changes;
        // OnMediaOpenedAfterBuffering applies the speed when media opens.
        if (m_media != null)
        {
            m_media.SpeedRatio = PlaybackSpeed;
        }

        RaisePropertyChanged(() => PlaybackSpeed);
        RaisePropertyChanged(() => PlaybackSpeedStr);
    }

    void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
    {
        // When WindowsFileChecker.HasBlockingFiles returns false, the codec dialog is shown
        // instead of the error text; the returned task is not awaited here.
        if (!WindowsFileChecker.HasBlockingFiles())
        {
            GuiUtils.Invoke(() => { HandleMediaPlayer(); }, true);
            return;
        }

        ErrorMessage = Loc.Get(StringDecryptor.GetString(689388467));
        IsBuffering = false;
    }

    async Task HandleMediaPlayer()
    {
        var msgBoxVM = new TextMessageDialogViewModel(Loc.Get(StringDecryptor.GetString(689388219)), MessageBoxButton.YesNo, MessageBoxImage.Question);
        await m_view.subDialogOverlay.ShowDialog(msgBoxVM);

        // Any answer other than Yes closes the player without changing the registry.
        if (msgBoxVM.Result != MessageBoxResult.Yes)
        {
            Terminate();
            return;
        }

        var applied = await ApplyCodecRegistrySettings();
        // The user is told whether the change worked, and the player closes afterward either way.
        await HandlePostInstallMessage(applied ? Loc.Get(StringDecryptor.GetString(689388224)) : Loc.Get(StringDecryptor.GetString(689388177)));
        GuiUtils.Invoke(Terminate, true);
    }

    static async Task<bool> ApplyCodecRegistrySettings()
    {
        // UseShellExecute with a Verb runs the process through the shell, which a verb needs; the
        // window is hidden.
        var processStartInfo = new ProcessStartInfo
        {
            FileName = GetRegExePath(),
            Arguments = StringDecryptor.GetString(689387802),
            UseShellExecute = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            Verb = StringDecryptor.GetString(689388199)
        };

        try
        {
            using (var process = Process.Start(processStartInfo))
            {
                // Process.Start can return null when no new process is started, and that case
                // counts as failure.
                if (process == null) return false;

                // WaitForExit blocks, so it runs on a pool thread to keep the dialog and UI thread
                // responsive.
                await Task.Run(() => process.WaitForExit());

                // Exit code 0 or 3010 counts as success; any other code, or any exception below,
                // returns false.
                return process.ExitCode == 0 || process.ExitCode == 3010;
            }
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static string GetRegExePath()
    {
        var systemRoot = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        // A 32-bit process on 64-bit Windows first tries one system folder and falls back to the
        // other one when the file is not there.
        if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem) // x86 process, amd64 O/S
        {
            var sysWow64Path = Path.Combine(systemRoot, StringDecryptor.GetString(689388520), StringDecryptor.GetString(689388536));
            if (System.IO.File.Exists(sysWow64Path))
                return sysWow64Path;
        }
        return Path.Combine(systemRoot, StringDecryptor.GetString(689387628), StringDecryptor.GetString(689388536));
    }

    async Task HandlePostInstallMessage(string message)
    {
        var msgBoxVM = new TextMessageDialogViewModel(message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        await m_view.subDialogOverlay.ShowDialog(msgBoxVM);
    }

    void OnMediaOpenedAfterBuffering(object sender, RoutedEventArgs e)
    {
        var time = m_media.NaturalDuration.TimeSpan;
        // The slider is measured in seconds from here on; IsAtEnd, Play and the seek handlers all
        // rely on that.
        m_player.seekProgressBar.Maximum = time.TotalSeconds;
        IsBuffering = false;
        // Clips of an hour or more get a different format string than shorter ones.
        m_timeFormat = time.Hours > 0 ? StringDecryptor.GetString(689388491) : StringDecryptor.GetString(689388478);

        TotalTimeStr = m_media.NaturalDuration.TimeSpan.ToString(m_timeFormat);
        TotalTime = m_media.NaturalDuration.TimeSpan;
        ElapsedTime = TimeSpan.Parse(StringDecryptor.GetString(689388504)).ToString(m_timeFormat);

        // Reapply playback speed on each new media load
        m_media.SpeedRatio = PlaybackSpeed;
    }

    void Terminate()
    {
        // Fullscreen is left first so the main window does not stay fullscreen after the app
        // closes.
        ExitFullScreen();
        m_app.Close();
        m_media.Close();
        m_cursorHideTimer.Stop();
        m_movieStopTimer.Stop();
    }

    void HandleClose()
    {
        // With Escape, the first press leaves fullscreen and a second press closes the player.
        if (IsFullScreenMode)
        {
            ExitFullScreen();
            return;
        }

        Terminate();
    }

    void ExitFullScreen()
    {
        SetFullScreen(false);
    }

    void OnSingleClick()
    {
        GuiUtils.Invoke(PlayOrPause, true);
        if (m_player.controlsGrid.Visibility == Visibility.Collapsed)
        {
            m_player.controlsGrid.Visibility = Visibility.Visible;
        }

        // The controls are raised above the video before the storyboard runs; OnFadeCompleted sets
        // the Z-index to -1 when it ends.
        m_player.controlsGrid.SetValue(Panel.ZIndexProperty, 4);
        m_showStoryboard.Begin();
    }

    void OnDoubleClick()
    {
        SetFullScreen(!IsFullScreenMode);
    }

    void OnMouseClick(object sender, MouseButtonEventArgs e)
    {
        // Stop and Start restart the interval, so each click extends the wait for the next one.
        m_doubleClickTimer.Stop();
        m_clickCount++;
        m_doubleClickTimer.Start();
    }

    void OnMouseMove(MouseEventArgs e)
    {
        if (!m_isMoveVisible)
        {
            GuiUtils.Invoke(ShowCursor, true);
            m_isMoveVisible = true;
        }

        // Stop and Start restart the hide countdown from zero on every move.
        m_cursorHideTimer.Stop();
        m_cursorHideTimer.Start();
    }

    void OnMouseWheel(MouseWheelEventArgs e)
    {
        // logic for increasing or decreasing volume
        if (e.Delta > 0 && VolumeLevel < 1) VolumeLevel += 0.1;
        else if (e.Delta < 0 && VolumeLevel > 0) VolumeLevel -= 0.1;
    }

    void OnMuteUnmute(MouseWheelEventArgs e)
    {
        m_isMuted = !m_isMuted;
        RaisePropertyChanged(() => VolumeLevel);
    }

    void PlayOrPause()
    {
        ErrorMessage = null;
        if (IsPaused)
        {
            Play();
            return;
        }

        Pause();
    }

    void Pause()
    {
        m_movieStopTimer.Stop();
        // Pausing clears any buffering state so the busy cursor is not left showing.
        if (IsBuffering) IsBuffering = false;
        m_media.Pause();
        IsPaused = true;
    }

    void Play()
    {
        m_movieStopTimer.Start();
        // After the end of the clip, Play restarts from 0 instead of at the last position.
        if (IsAtEnd()) m_player.seekProgressBar.Value = 0;
        m_media.Play();
        // The position is set from the slider, so a seek made while paused takes effect when
        // playback resumes.
        m_media.Position = TimeSpan.FromSeconds(m_player.seekProgressBar.Value);
        IsPaused = false;
    }

    void OnMediaSliderMouseDown(object sender, MouseButtonEventArgs e)
    {
        // get slider x coordinate
        var x = e.GetPosition(m_player.seekProgressBar).X;
        // divide x coordinate by total to get percentage
        var percentage = x / m_player.seekProgressBar.ActualWidth;
        // multiply by total time to get time
        m_player.seekProgressBar.Value = percentage * m_player.seekProgressBar.Maximum;
        m_media.Position = TimeSpan.FromSeconds(m_player.seekProgressBar.Value);
    }

    void OnMediaSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // This reads the media position, not the slider value, so the text shows where playback
        // actually is.
        ElapsedTime = m_media.Position.ToString(m_timeFormat);
    }

    void MovieStopTimerOnTick(object sender, EventArgs e)
    {
        m_player.seekProgressBar.Value = m_media.Position.TotalSeconds;
    }

    void LoadSettings()
    {
        var settings = m_view?.SettingsService?.GetSettings<SettingsApps>();
        if (settings == null) return;
        m_volume = settings.VideoVolume;
        RaisePropertyChanged(() => VolumeLevel);
    }

    void SetFullScreen(bool aFullScreen)
    {
        IsFullScreenMode = aFullScreen;
        System.Windows.Application.Current.MainWindow.SetValue(CustomChromeWindow.IsFullScreenModeProperty, IsFullScreenMode);
    }

    public void OnKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Space: PlayPauseCommand.Execute(null); break;
            case Key.Escape: CloseOrExitFullScreenCommand.Execute(null); break;
            case Key.Up: VolumeUpCommand.Execute(null); break;
            case Key.Down: VolumeDownCommand.Execute(null); break;
            case Key.Right: ForwardCommand.Execute(null); break;
            case Key.Left: RewindCommand.Execute(null); break;
            case Key.M: MuteUnmuteCommand.Execute(null); break;

            // Playlist navigation
            case Key.N: NextCommand.Execute(null); break;
            case Key.P: PreviousCommand.Execute(null); break;

            // Fullscreen toggle: F and F11
            case Key.F:
            case Key.F11:
                ToggleFullscreenCommand.Execute(null); break;
        }
    }

    void OnMediaOpenedOrBuffering(object sender, RoutedEventArgs e)
    {
        IsBuffering = false;
    }

    void OnMediaEnded(object sender, RoutedEventArgs e)
    {
        // At the end of the last item, or of a file outside the playlist, the player pauses
        // instead of advancing.
        if (HasNextInPlaylist())
        {
            NextInPlaylist();
            return;
        }

        Pause();
    }

    void TurnOnBufferingIndicator(object sender, RoutedEventArgs e)
    {
        // Buffering events while paused are ignored, so the busy cursor does not appear while
        // nothing plays.
        if (IsPaused) return;
        IsBuffering = true;
    }

    void OnFadeCompleted(object sender, EventArgs e)
    {
        m_player.controlsGrid.SetValue(Panel.ZIndexProperty, -1);
    }

    void ShowCursor()
    {
        // This undoes HideCursorOnTick by fading bufferingGrid back in and restoring the arrow
        // cursor.
        m_player.bufferingGrid.BeginAnimation(UIElement.OpacityProperty, new Ani.DoubleAnimation(1d, new Duration(TimeSpan.Parse(StringDecryptor.GetString(689388341)))));
        m_player.Cursor = System.Windows.Input.Cursors.Arrow;
    }
}
