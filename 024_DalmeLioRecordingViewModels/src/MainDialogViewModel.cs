/*
 * Drives a screen-recording dialog through Ready, Recording, Paused and Stopping on top of
 * ScreenRecorderLib's Recorder. A start request from a button, a taskbar thumb button, another
 * launch's payload or StartMode picks a source, runs an optional countdown, builds a recorder from
 * the settings and begins writing an mp4. The recorder's status events then move State, start the
 * elapsed-seconds timer, register stop and pause hotkeys and show an on-screen indicator.
 * Completion yields a ResultFile and runs the clipboard and share actions, while failures go
 * through OnReset. IsBusy keeps start, pause, stop and resume from overlapping, and the pending
 * source and follow fields carry a picked source from OnStart into CreateRecorder, ShowIndicator
 * and FollowTimer_Tick.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using DalmeLio.Recording.Core;
using DalmeLio.Recording.Misc;
using DalmeLio.Recording.Models;
using GalaSoft.MvvmLight;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;
using NeatView.Views;
using ScreenRecorderLib;

namespace DalmeLio.Recording.ViewModels
{
	public class MainDialogViewModel : DialogViewModel<Views.MainDialog>
	{
		/// <summary>
		/// Mode to start in once the dialog loads; OnLoaded clears it after reading it, so it
		/// starts only once and counts as a hotkey start.
		/// </summary>
		public RecordingMode? StartMode { get; set; }


		State _state = State.Ready;
		/// <summary>
		/// Each change re-raises every derived flag and Icon and rebuilds the taskbar thumb
		/// buttons, so bound views follow without their own notifications; setting the current
		/// value does nothing.
		/// </summary>
		State State
		{
			get { return _state; }
			set
			{
				if (value == _state)
					return;
				_state = value;
				RaisePropertyChanged(() => State);
				RaisePropertyChanged(() => IsReadyToRecord);
				RaisePropertyChanged(() => IsRecordedFileExists);
				RaisePropertyChanged(() => IsRecording);
				RaisePropertyChanged(() => IsRecordingOrPaused);
				RaisePropertyChanged(() => IsPaused);
				RaisePropertyChanged(() => IsStoppingRecording);
				GuiUtils.Invoke(() => RefreshTaskbarButtons());
				RaisePropertyChanged(() => Icon);
			}
		}

		/// <summary>
		/// Ready splits by ResultFile: with no file the record buttons apply, with one the result
		/// actions apply, which is the state after a finished recording.
		/// </summary>
		public bool IsReadyToRecord => State == State.Ready && ResultFile == null;
		public bool IsRecordedFileExists => State == State.Ready && ResultFile != null;
		public bool IsRecording => State == State.Recording;
		public bool IsRecordingOrPaused => State == State.Recording || State == State.Paused;
		public bool IsPaused => State == State.Paused;
		public bool IsStoppingRecording => State == State.Stopping;

		public Dialog MainDialog { get; set; }

		public override string Title => NeatLoc.Get("Recorder.Title");

		public override object Icon
		{
			get
			{
				if (State == State.Recording)
					return FlatIcon.Get("ScreenRecordRedIcon");
				return FlatIcon.Get("ScreenRecordIcon");
			}
		}

		public ICommand RecordCommand => new DelegateCommand(() => OnStart(RecordingMode.FullScreen));
		/// <summary>
		/// RecordCommand and this command both start a full-screen recording.
		/// </summary>
		public ICommand RecordFullScreenCommand => new DelegateCommand(() => OnStart(RecordingMode.FullScreen));
		public ICommand RecordRegionCommand => new DelegateCommand(() => OnStart(RecordingMode.Region));
		public ICommand RecordWindowCommand => new DelegateCommand(() => OnStart(RecordingMode.Window));
		public ICommand ShowInExplorerCommand => new DelegateCommand(OnShowInExplorer);
		public ICommand CopyToClipboardCommand => new DelegateCommand(OnCopyToClipboard);
		public ICommand ResetCommand => new DelegateCommand(OnReset);
		public ICommand DiscardCommand => new DelegateCommand(OnDiscard);
		public ICommand StopCommand => new DelegateCommand(OnStop);
		public ICommand PauseCommand => new DelegateCommand(OnPause);
		public ICommand ResumeCommand => new DelegateCommand(OnResume);
		public ICommand OpenInDalmelioCommand => new DelegateCommand(OnOpenInDalmelio);
		public ICommand QuickShareCommand => new DelegateCommand(OnQuickShare);
		public ICommand ShowSettingsCommand => new DelegateCommand(OnShowSettings);

		SettingsModel _settings;
		/// <summary>
		/// Fetched on first use and cached for the dialog's life; the settings dialog is handed
		/// this same instance.
		/// </summary>
		SettingsModel Settings => _settings ?? (_settings = Misc.Settings.Get());


		ResultFileViewModel _resultFile;
		public ResultFileViewModel ResultFile
		{
			get { return _resultFile; }
			// Both Ready flags depend on ResultFile, so they are re-raised here as well as from
			// State.
			set
			{
				if (Equals(value, _resultFile))
					return;
				_resultFile = value;
				RaisePropertyChanged(() => ResultFile);
				RaisePropertyChanged(() => IsReadyToRecord);
				RaisePropertyChanged(() => IsRecordedFileExists);
			}
		}


		/// <summary>
		/// Replaced for each run in CreateRecorder; _filePath is the mp4 of the current or last
		/// run, cleared by OnReset and read by the result actions.
		/// </summary>
		Recorder _rec;
		string _filePath;

		/// <summary>
		/// Ticks once a second; Timer_Tick counts only ticks that land in Recording, so paused time
		/// is left out of the elapsed length.
		/// </summary>
		readonly System.Windows.Threading.DispatcherTimer _timer;
		int _elapsedSeconds;


		public MainDialogViewModel()
		{
			_timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1.0) };
			_timer.Tick += Timer_Tick;
		}

		/// <summary>
		/// A taskbar setup failure is shown without awaiting it, so loading goes on and a pending
		/// StartMode still starts.
		/// </summary>
		protected override Task OnLoaded()
		{
			try
			{
				RefreshTaskbarButtons();
			}
			catch (Exception)
			{
				_ = ShowError(NeatLoc.Get("Recorder.Error.Init"));
			}
			if (StartMode != null)
			{
				var mode = StartMode.Value;
				StartMode = null;
				_startedByHotkey = true;
				OnStart(mode);
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Handles a request passed on from another launch. While a run is active the request is
		/// logged and ignored and the taskbar flashes; a payload that parses as a RecordingMode,
		/// ignoring case, starts that mode as a hotkey start; any other payload just restores and
		/// activates the window.
		/// </summary>
		public void HandleInstanceRequest(string payload)
		{
			GuiUtils.Invoke(() =>
			{
				if (State == State.Recording || State == State.Paused || State == State.Stopping)
				{
					RecorderLog.Write("Ignored a '" + payload + "' request - a recording is already running.");
					InstanceGate.FlashTaskbar(new System.Windows.Interop.WindowInteropHelper(MainDialog).Handle);
					return;
				}
				if (Enum.TryParse(payload, ignoreCase: true, out RecordingMode mode)) // a hotkey launch
				{
					_startedByHotkey = true;
					OnStart(mode);
				}
				else
				{
					if (MainDialog.WindowState == WindowState.Minimized) // just bring the window back up
						MainDialog.WindowState = WindowState.Normal;
					MainDialog.Activate();
				}
			});
		}

		/// <summary>
		/// Each teardown step has its own try so one failure does not skip the rest: an active run
		/// is stopped before the recorder is disposed, then settings are saved, the indicator
		/// closed and hotkeys released.
		/// </summary>
		protected override Task OnClosing(System.ComponentModel.CancelEventArgs args)
		{
			try
			{
				if (State == State.Recording || State == State.Paused || State == State.Stopping)
					_rec?.Stop();
			}
			catch (Exception)
			{ }
			try { _rec?.Dispose(); }
			catch (Exception)
			{ }
			try { Misc.Settings.Save(); }
			catch (Exception)
			{ }
			try { CloseIndicator(); }
			catch (Exception)
			{ }
			try { _hotkeys.Dispose(); }
			catch (Exception)
			{ }
			return base.OnClosing(args);
		}

		/// <summary>
		/// async void, so every error is caught here. IsBusy drops repeated starts; a cancelled
		/// region or window pick returns before any state changes, and full-screen resolves its
		/// display through GetDisplay and clears the follow fields.
		/// </summary>
		async void OnStart(RecordingMode mode)
		{
			if (IsBusy)
				return;
			try
			{
				IsBusy = true;


				if (mode == RecordingMode.Region)
				{
					var pick = SourcePicker.PickRegion();
					if (pick.Cancelled)
					{
						IsBusy = false;
						return;
					}
					_pendingSource = pick.Source;
					_pendingIndicatorRect = pick.IndicatorScreenRect;
					_pendingIndicatorHwnd = IntPtr.Zero;
				}
				else if (mode == RecordingMode.Window)
				{
					var pick = SourcePicker.PickWindow();
					if (pick.Cancelled)
					{
						IsBusy = false;
						return;
					}
					_pendingSource = pick.Source;
					_pendingIndicatorRect = null;
					_pendingIndicatorHwnd = pick.IndicatorHwnd;
					_followHwnd = pick.FollowHwnd;
					_followMonitor = pick.FollowMonitor;
				}
				else
				{
					var display = GetDisplay();
					_pendingSource = new RecordableDisplay(display.FriendlyName, display.DeviceName);
					_pendingIndicatorRect = null;
					_pendingIndicatorHwnd = IntPtr.Zero;
					_followHwnd = IntPtr.Zero;
					_followMonitor = null;
				}


				// With a countdown the window is minimized first so it is out of the way at start;
				// with CountdownSeconds 3 it minimizes, waits for the countdown window to finish,
				// then goes on.
				if (Settings.CountdownSeconds > 0)
					GuiUtils.Invoke(() => { MainDialog.WindowState = WindowState.Minimized; });
				await RunCountdown(Settings.CountdownSeconds);

				// The name holds the local start time down to the second, year-month-day then
				// hour-minute-second.
				_filePath = Path.Combine(GetStorageFolder(), $"Screen recording - {DateTime.Now:yyyy-MM-dd--HH-mm-ss}.mp4");

				// Clearing the previous result moves the view from the result actions back to the
				// record state before capture begins.
				ResultFile = null;

				// Recorder creation and Record run off the calling thread; the loop then polls
				// every 100 ms, up to 5 seconds, for the status event to move State out of Ready.
				await Task.Run(async () =>
				{
					CreateRecorder();
					MinimizeIfNeeded();
					_rec.Record(_filePath);

					var startTimeStamp = DateTime.Now;
					while ((State == State.Ready) && (DateTime.Now - startTimeStamp).TotalSeconds < 5.0)
						await Task.Delay(100);
				});
				// Still Ready after the wait means the start failed; the catch shows the error and
				// resets.
				if (State == State.Ready)
					throw new Exception(NeatLoc.Get("Recorder.Error.DidNotStart"));
			}
			catch (Exception e)
			{
				// Capture failed to come up. The usual cause is Windows Media
				// Foundation being unavailable on this Windows edition.
				var msg = e.Message;
				// The Media Foundation check only swaps the message; if the check itself throws,
				// the original exception text is shown.
				try
				{
					if (!WindowsMediaFoundationChecker.IsInstalled())
						msg = NeatLoc.Get("Recorder.Error.WmfMissing");
				}
				catch { }
				await ShowError(msg);
				OnReset();
			}
			finally
			{
				// Cleared in every case, so a later in-app start minimizes only when
				// MinimizeOnRecord is set.
				IsBusy = false;
				_startedByHotkey = false;
			}
		}

		/// <summary>
		/// Set by OnStart and read later: the source is consumed once by CreateRecorder, the rect
		/// or window handle decides how ShowIndicator builds its window, and the follow fields
		/// drive FollowTimer_Tick. CloseIndicator clears all of them except the source.
		/// </summary>
		RecordingSourceBase _pendingSource;
		Rect? _pendingIndicatorRect;
		IntPtr _pendingIndicatorHwnd;
		RecordingIndicatorWindow _indicator;
		IntPtr _followHwnd;
		MonitorHelper.DisplayInfo _followMonitor;
		string _followSourceId;
		System.Windows.Threading.DispatcherTimer _followTimer;

		/// <summary>
		/// Called inside OnStart's Task.Run, so the window change goes through GuiUtils.Invoke; a
		/// hotkey run minimizes even when the setting is off.
		/// </summary>
		void MinimizeIfNeeded()
		{
			if (!Settings.MinimizeOnRecord && !_startedByHotkey)
				return;
			GuiUtils.Invoke(() => { MainDialog.WindowState = WindowState.Minimized; });
		}

		/// <summary>
		/// The task completes when the countdown window calls back; zero or negative seconds skip
		/// it, and TrySetResult keeps a repeated callback from throwing.
		/// </summary>
		static Task RunCountdown(int seconds)
		{
			if (seconds <= 0)
				return Task.CompletedTask;
			var tcs = new TaskCompletionSource<bool>();
			GuiUtils.Invoke(() => CountdownWindow.Run(seconds, () => tcs.TrySetResult(true)));
			return tcs.Task;
		}


		/// <summary>
		/// Runs with wait: true so the keys are in place before the status handler goes on; old
		/// registrations are dropped first so a new run does not stack on the previous run's keys.
		/// </summary>
		void RegisterRecordingHotkeys()
		{
			GuiUtils.Invoke(() =>
			{
				try
				{
					_hotkeys.UnregisterAll();
					LogHotkey("stop", Settings.StopHotKey, _hotkeys.Register(Settings.StopHotKey, OnStop));

					LogHotkey("pause", Settings.PauseHotKey, _hotkeys.Register(Settings.PauseHotKey, TogglePause));
				}
				catch (Exception e)
				{
					RecorderLog.Write("Recording hotkeys failed: " + e);
				}
			}, wait: true);
		}

		/// <summary>
		/// Logs only a shortcut that is set but could not be registered; a blank shortcut counts as
		/// turned off and stays silent.
		/// </summary>
		static void LogHotkey(string name, string shortcut, bool registered)
		{
			if (string.IsNullOrWhiteSpace(shortcut) || registered)
				return;
			RecorderLog.Write("Could not register the " + name + " hotkey '" + shortcut + "' - another application owns it.");
		}

		void ReleaseRecordingHotkeys()
		{
			GuiUtils.Invoke(() =>
			{
				try { _hotkeys.UnregisterAll(); }
				catch (Exception) { }
			}, wait: true);
		}

		/// <summary>
		/// One hotkey flips between pause and resume from the current State; in Ready or Stopping
		/// it does nothing.
		/// </summary>
		void TogglePause()
		{
			if (IsRecording)
				OnPause();
			else if (IsPaused)
				OnResume();
		}

		/// <summary>
		/// Only asks the recorder to pause; State becomes Paused when the recorder raises its
		/// Paused status. Any error resets to Ready.
		/// </summary>
		async void OnPause()
		{
			if (IsBusy)
				return;
			try
			{
				IsBusy = true;
				await Task.Run(() => { _rec.Pause(); });
			}
			catch (Exception e)
			{
				await ShowError(e.Message);
				OnReset();
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Sets Stopping at once so the view and taskbar reflect it, but Ready and the result file
		/// come only from Rec_OnRecordingComplete.
		/// </summary>
		async void OnStop()
		{
			if (IsBusy)
				return;
			try
			{
				IsBusy = true;
				State = State.Stopping;
				await Task.Run(() => { _rec.Stop(); });
			}

			catch (Exception e)
			{
				await ShowError(e.Message);
				OnReset();
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// The recorder's Recording status arriving while IsPaused goes to the resume branch of
		/// Rec_OnStatusChanged, which keeps the elapsed count.
		/// </summary>
		async void OnResume()
		{
			if (IsBusy)
				return;
			try
			{
				IsBusy = true;
				await Task.Run(() => { _rec.Resume(); });
			}
			catch (Exception e)
			{
				await ShowError(e.Message);
				OnReset();
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// After 75 ticks in Recording the title reads 00:01:15 followed by the recording text;
		/// ticks while Paused or Stopping are not counted.
		/// </summary>
		void Timer_Tick(object sender, EventArgs e)
		{
			if (State == State.Recording)
			{
				_elapsedSeconds++;
				GuiUtils.Invoke(() =>
				{
					MainDialog.Title = $"{GetElapsedTime():hh\\:mm\\:ss} - {NeatLoc.Get("Recorder.State.Recording")}";
				});
			}
		}

		TimeSpan GetElapsedTime()
		{
			return TimeSpan.FromSeconds(_elapsedSeconds);
		}

		void OnShowSettings()
		{
			Dialog.SubDialogOverlay.ShowStaticDialog(new SettingsDialogViewModel(Settings));
		}


		/// <summary>
		/// Disposes any previous recorder and builds a new one. The pending source is used once and
		/// cleared, falling back to GetDisplay; its ID is kept so the follow timer can move that
		/// source's rect. Handlers are attached before OnStart calls Record.
		/// </summary>
		void CreateRecorder()
		{
			try
			{
				_rec?.Dispose();
			}
			catch (Exception)
			{ }
			_rec = Recorder.CreateRecorder();

			RecordingSourceBase source;
			if (_pendingSource != null)
			{
				source = _pendingSource;
				_pendingSource = null;
			}
			else
			{
				var display = GetDisplay();
				source = new RecordableDisplay(display.FriendlyName, display.DeviceName);
			}
			_followSourceId = source.ID;

			var options = new RecorderOptions
			{
				AudioOptions = new AudioOptions
				{
					IsAudioEnabled = Settings.RecordAudio
				},
				SourceOptions = new SourceOptions
				{
					RecordingSources = new List<RecordingSourceBase>()
				},
				VideoEncoderOptions = new VideoEncoderOptions
				{
					Framerate = Settings.Framerate,
					Quality = Settings.Quality
				}
			};
			options.SourceOptions.RecordingSources.Add(source);

			_rec.SetOptions(options);

			_rec.OnRecordingComplete += Rec_OnRecordingComplete;
			_rec.OnRecordingFailed += Rec_OnRecordingFailed;
			_rec.OnStatusChanged += Rec_OnStatusChanged;
		}

		/// <summary>
		/// Does the same cleanup as completion (timer, hotkeys, indicator) but then shows an error
		/// and resets, so no result file is offered.
		/// </summary>
		private async void Rec_OnRecordingFailed(object sender, RecordingFailedEventArgs e)
		{
			_timer.Stop();
			ReleaseRecordingHotkeys();
			GuiUtils.Invoke(() => CloseIndicator());
			await ShowError(NeatLoc.Get("Recorder.Error.Failed"));
			OnReset();
		}

		/// <summary>
		/// Picks a display in this order: with no saved display, the one holding the main window;
		/// with a saved device name, that display; then, if none matched, the first listed. An
		/// empty list gives null.
		/// </summary>
		RecordableDisplay GetDisplay()
		{
			var displaysList = Recorder.GetDisplays();

			RecordableDisplay monitorToRecord = null;

			if (Settings.Display == null)
			{
				GuiUtils.Invoke(() =>
				{
					var windowHandle = MonitorHelper.GetMainWindowHandle();
					var monitorHandle = MonitorHelper.MonitorFromWindow(windowHandle, 2);
					var monitor = MonitorHelper.GetMonitors().FirstOrDefault(c => c.Handle == monitorHandle);

					monitorToRecord = displaysList.FirstOrDefault(c => monitor != null && c.DeviceName == monitor.DeviceName);
				}, true);
			}
			else
			{
				monitorToRecord = displaysList.FirstOrDefault(c => c.DeviceName == Settings.Display);

				if (monitorToRecord == null)
				{
					// Clearing a name no longer present makes later starts use the main window's
					// display.
					Settings.Display = null;
				}
			}

			if (monitorToRecord == null)
			{
				monitorToRecord = displaysList.FirstOrDefault();
			}

			return monitorToRecord;
		}

		/// <summary>
		/// IsPaused, read before State changes, tells a fresh start from a resume: a fresh start
		/// resets the counter, starts the timer and registers hotkeys, while a resume only restores
		/// icon and indicator. Paused hides the indicator and writes the frozen elapsed time into
		/// the title; any other status leaves State alone.
		/// </summary>
		private void Rec_OnStatusChanged(object sender, RecordingStatusEventArgs e)
		{
			if (e.Status == RecorderStatus.Recording && !IsPaused)
			{
				State = State.Recording;
				_elapsedSeconds = 0;
				_timer.Start();
				RegisterRecordingHotkeys();
				GuiUtils.Invoke(() =>
				{
					MainDialog.Icon = GetWndImage();
					MainDialog.Title = NeatLoc.Get("Recorder.State.Started");
					ShowIndicator();
				});
			}
			else if (e.Status == RecorderStatus.Recording && IsPaused)
			{
				State = State.Recording;
				GuiUtils.Invoke(() =>
				{
					MainDialog.Icon = GetWndImage();
					ShowIndicator();
				});
			}
			else if (e.Status == RecorderStatus.Paused)
			{
				State = State.Paused;
				GuiUtils.Invoke(() =>
				{
					MainDialog.Icon = GetWndImage();
					MainDialog.Title = $"{GetElapsedTime():hh\\:mm\\:ss} - {NeatLoc.Get("Recorder.State.Paused")}";
					HideIndicator();
				});
			}
		}

		/// <summary>
		/// Reuses a hidden indicator, else builds one around the picked region or window;
		/// full-screen runs have neither, so no indicator appears.
		/// </summary>
		void ShowIndicator()
		{
			if (_indicator != null)
			{
				_indicator.Visibility = Visibility.Visible;
			}
			else if (_pendingIndicatorRect != null)
			{
				_indicator = new RecordingIndicatorWindow(_pendingIndicatorRect.Value);
				_indicator.Show();
			}
			else if (_pendingIndicatorHwnd != IntPtr.Zero)
			{
				_indicator = new RecordingIndicatorWindow(_pendingIndicatorHwnd);
				_indicator.Show();
			}


			// Start following the target window if this is a window recording.
			if (_followHwnd != IntPtr.Zero && _followMonitor != null && _followSourceId != null && _followTimer == null)
			{
				// Background priority every 50 ms, about 20 updates a second, so following yields
				// to input and rendering.
				_followTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background)
				{
					Interval = TimeSpan.FromMilliseconds(50)
				};
				_followTimer.Tick += FollowTimer_Tick;
				_followTimer.Start();
			}
			else
			{
				_followTimer?.Start();
			}
		}

		void HideIndicator()
		{
			// Hidden rather than closed so a resume shows the same window again.
			if (_indicator != null)
				_indicator.Visibility = Visibility.Hidden;

			// Following stops while paused and starts again when recording resumes.
			_followTimer?.Stop();
		}

		/// <summary>
		/// Ends the run's on-screen state: closes the indicator, detaches and drops the follow
		/// timer, and clears the pending indicator and follow fields so the next run starts with
		/// none of them.
		/// </summary>
		void CloseIndicator()
		{
			if (_indicator != null)
			{
				try { _indicator.Close(); } catch { }
				_indicator = null;
			}
			if (_followTimer != null)
			{
				_followTimer.Stop();
				_followTimer.Tick -= FollowTimer_Tick;
				_followTimer = null;
			}
			_pendingIndicatorRect = null;
			_pendingIndicatorHwnd = IntPtr.Zero;
			_followHwnd = IntPtr.Zero;
			_followMonitor = null;
			_followSourceId = null;
		}

		private void Rec_OnRecordingComplete(object sender, RecordingCompleteEventArgs e)
		{
			State = State.Ready;
			_timer.Stop();
			ReleaseRecordingHotkeys();

			// The elapsed text is taken before any reset, so it shows recorded time without
			// pauses, e.g. 00:02:10.
			ResultFile = new ResultFileViewModel(
				_filePath,
				$"{GetElapsedTime():hh\\:mm\\:ss}"
			);

			GuiUtils.Invoke(() =>
			{
				MainDialog.Icon = GetWndImage();
				MainDialog.Title = NeatLoc.Get("Recorder.Title");
				CloseIndicator();
				RunPostRecordActions();
			});
		}

		/// <summary>
		/// Nothing is copied or shared when the output file is missing; a clipboard failure is
		/// ignored so auto-share still runs.
		/// </summary>
		void RunPostRecordActions()
		{
			if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
				return;

			if (Settings.CopyToClipboard)
			{
				try
				{
					Clipboard.SetFileDropList(new StringCollection { _filePath });
				}
				catch (Exception) { }
			}

			if (Settings.AutoShare)
				LaunchQuickShare();
		}

		/* Hands the recording to DalmeLio's `share` quick-upload command,
		 * started as its own process. */
		void LaunchQuickShare()
		{
			// The executable is looked up beside this assembly; without a directory nothing
			// starts.
			var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (currentDirectory == null)
				return;
			_ = System.Diagnostics.Process.Start(Path.Combine(currentDirectory, "DalmeLio.exe"), $"share --files \"{_filePath}\"");
		}

		/// <summary>
		/// The recording icon appears only in Recording; Paused, Stopping and Ready use the normal
		/// icon.
		/// </summary>
		BitmapImage GetWndImage()
		{
			if (IsRecording)
				return new BitmapImage(new Uri("pack://application:,,,/Resources/icon-recording.ico", UriKind.RelativeOrAbsolute));
			return new BitmapImage(new Uri("pack://application:,,,/Resources/icon.ico", UriKind.RelativeOrAbsolute));
		}

		/// <summary>
		/// Builds a fresh TaskbarItemInfo each call and replaces the old one: Ready gets Record,
		/// Recording gets Stop and Pause, Paused gets Stop and Resume, and Stopping gets no
		/// buttons.
		/// </summary>
		void RefreshTaskbarButtons()
		{
			var taskbar = new TaskbarItemInfo();

			var play = new ThumbButtonInfo
			{
				ImageSource = new BitmapImage(new Uri("pack://application:,,,/DalmeLio.Recording;component/Resources/record.ico")),
				Command = RecordCommand,
				Description = NeatLoc.Get("Recorder.Record")
			};

			var stop = new ThumbButtonInfo
			{
				ImageSource = new BitmapImage(new Uri("pack://application:,,,/DalmeLio.Recording;component/Resources/stop.ico")),
				Command = StopCommand,
				Description = NeatLoc.Get("Recorder.Stop")
			};

			var pause = new ThumbButtonInfo
			{
				ImageSource = new BitmapImage(new Uri("pack://application:,,,/DalmeLio.Recording;component/Resources/pause.ico")),
				Command = PauseCommand,
				Description = NeatLoc.Get("Recorder.Pause")
			};

			var resume = new ThumbButtonInfo
			{
				ImageSource = new BitmapImage(new Uri("pack://application:,,,/DalmeLio.Recording;component/Resources/resume.ico")),
				Command = ResumeCommand,
				Description = NeatLoc.Get("Recorder.Resume")
			};
			if (State == State.Ready)
			{
				taskbar.ThumbButtonInfos.Add(play);
			}
			else if (State == State.Recording)
			{
				taskbar.ThumbButtonInfos.Add(stop);
				taskbar.ThumbButtonInfos.Add(pause);
			}
			else if (State == State.Paused)
			{
				taskbar.ThumbButtonInfos.Add(stop);
				taskbar.ThumbButtonInfos.Add(resume);
			}

			MainDialog.TaskbarItemInfo = taskbar;
		}

		async Task ShowError(string msg = null)
		{
			// A null message falls back to the generic error text.
			await Dialog.SubDialogOverlay.ShowDialog(DialogsUtil.Error(msg ?? NeatLoc.Get("Recorder.Error.Generic")));
		}

		void OnOpenInDalmelio()
		{
			// Tries to hand the file to a running DalmeLio first; only when no process takes the
			// message is a new one launched.
			bool success = WindowProcUtil.SendWndMessageToAllProcesses("screenrecord", "DalmeLio", _filePath, false);
			// A new process gets the path with the screen-record command; either way the dialog
			// then closes.
			if (!success)
			{
				var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				System.Diagnostics.Process.Start(Path.Combine(currentDirectory, "DalmeLio.exe"), "screen-record \"" + _filePath + "\"");
			}

			CloseDialog(true);
		}

		/// <summary>
		/// CloseDialog runs only after the launch, so a failed launch shows its error and leaves
		/// the dialog open.
		/// </summary>
		async void OnQuickShare()
		{
			try
			{
				LaunchQuickShare();
				CloseDialog(true);
			}
			catch (Exception e)
			{
				await ShowError(e.Message);
			}
		}

		async void OnDiscard()
		{
			// The path is copied before OnReset clears _filePath; the file is deleted only if it
			// still exists.
			var path = _filePath;
			OnReset();
			try
			{
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
					File.Delete(path);
			}
			catch (Exception e)
			{
				await ShowError(e.Message);
			}
		}

		/// <summary>
		/// Returns to Ready with no result and stops the counting timer; icon, title and indicator
		/// are reset together on the window.
		/// </summary>
		void OnReset()
		{
			State = State.Ready;
			_filePath = null;
			ResultFile = null;
			_timer?.Stop();

			GuiUtils.Invoke(() =>
			{
				MainDialog.Icon = GetWndImage();
				MainDialog.Title = NeatLoc.Get("Recorder.Title");
				CloseIndicator();
			});
		}

		void OnShowInExplorer()
		{
			System.Diagnostics.Process.Start("explorer.exe", "/select, \"" + _filePath + "\"");
		}

		/* Follows the recording's target window: reads the window's live rect and
		 * pushes it, clamped to its monitor, as the new source region via the
		 * dynamic-options builder. */
		void FollowTimer_Tick(object sender, EventArgs e)
		{
			// Does nothing unless a window run filled every follow field; CloseIndicator clears
			// them, which ends following.
			if (_rec == null || _followHwnd == IntPtr.Zero || _followMonitor == null || _followSourceId == null)
				return;
			if (!SourcePicker.TryGetWindowScreenRect(_followHwnd, out var wr))
				return; // the window's rect could not be read
			var clamped = SourcePicker.ClampToMonitorLocal(wr, _followMonitor);
			try
			{
				// Changes only the rect of the stored source ID; the other recorder options stay
				// as set.
				_rec.GetDynamicOptionsBuilder().SetSourceRectForRecordingSource(_followSourceId, clamped).Apply();
			}
			catch { /* best effort - keep whatever region is still applied */ }
		}

		async void OnCopyToClipboard()
		{
			try
			{
				Clipboard.SetFileDropList(new StringCollection { _filePath });
			}
			catch (Exception e)
			{
				await ShowError(e.Message);
			}
		}

		static string GetStorageFolder()
		{
			// Falls back to the temp folder when there is no Videos folder; the DalmeLio subfolder
			// is created when missing.
			var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
			if (!Directory.Exists(folder))
				folder = Path.GetTempPath();

			var path = Path.Combine(folder, "DalmeLio");
			// Checked on every start, so a removed folder is made again.
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Owned here and disposed in OnClosing; registration and release both go through
		/// GuiUtils.Invoke.
		/// </summary>
		readonly RecorderHotkeys _hotkeys = new RecorderHotkeys();

		/* whether the current recording run was started from a hotkey rather than the in-app
		 * Record button - a hotkey recording always minimizes the window, while the in-app
		 * one keeps it up unless the settings say otherwise */
		bool _startedByHotkey = false;
	}
}
