/*
 * Plays one audio file at a time and drives the spectrum views and the progress bar from it.
 * PrepareWaveStream chains a MediaFoundationReader through a sample provider and SampleInterceptor
 * into a WaveOutEvent, so every frame read for output is also fed to FftAnalyzer as a mono sample.
 * A 25 ms DispatcherTimer, started by StartPlayback, draws both visualizers, moves the progress
 * bar, checks for the end of the file and raises property notifications. StartPlayback has nothing
 * to play until PrepareFile has run, and after Stop or Dispose another PrepareFile is needed. Most
 * methods catch their exceptions and report them through ErrorOccurred, but PrepareFile lets them
 * reach its caller.
 */
using DalmeLio.Core.Misc;
using NAudio.Wave;
using NeatView.Misc;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MusicPlayer.PlayerCore
{
    /// <summary>
    /// メインプレイヤー機能クラス
    /// </summary>
    public sealed class MainAudioPlayer : IDisposable, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// オーディオ出力デバイス
        /// </summary>
        private IWavePlayer _waveOut;

        /// <summary>
        /// メディアデータ
        /// </summary>
        private MediaFoundationReader _mediaReader;

        /// <summary>
        /// 再生位置タイマー
        /// </summary>
        private readonly DispatcherTimer _positionTimer;

        /// <summary>
        /// スペクトラム
        /// </summary>
        private readonly SpectrumVisualizer _visualizer;

        /// <summary>
        /// スペクトラム(バー形式)
        /// </summary>
        private readonly BarSpectrumVisualizer _barVisualizer;

        /// <summary>
        /// スペクトラムの描画先
        /// </summary>
        private readonly Canvas _spectrumContainer;
        /// <summary>
        /// Canvas for the bar visualizer. It is null when no bar grid was passed, and so is
        /// _barVisualizer.
        /// </summary>
        private readonly Canvas _barSpectrumContainer;

        /// <summary>
        /// 再生経過時間の描画先
        /// </summary>
        private readonly ProgressBar _progressBar;

        /// <summary>
        /// 任意の描画先
        /// </summary>
        private readonly Grid _hostGrid, _barHostGrid;
        /// <summary>
        /// Volume on a 0–100 scale. It is kept even while no device exists, so PrepareWaveStream
        /// can apply it to the next device.
        /// </summary>
        private float _volume = 50f;
        private string _currentUrl;
        private readonly FftAnalyzer _fftAnalyzer;
        /// <summary>
        /// Set once the end has been reported, so PlaybackFinished fires once per file.
        /// PrepareFile, a restart from the end in StartPlayback, and Rewind clear it; Stop sets it.
        /// </summary>
        private bool _playbackFinished = false;
        /// <summary>
        /// True while PrepareFile swaps resources. During that time the PlaybackStopped handler and
        /// CheckPlaybackStopped ignore stops, so the file being replaced is not reported as
        /// finished.
        /// </summary>
        private bool _isLoadingFile = false;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="hostGrid">描画対象</param>
        /// <param name="progressBar">経過時間描画対象</param>
        /// <param name="barHostGrid">バースペクトラム描画対象</param>
        public MainAudioPlayer(Grid hostGrid, ProgressBar progressBar = null, Grid barHostGrid = null)
        {
            try
            {
                // hostGrid is required because a canvas is added to it right away. progressBar and
                // barHostGrid may be null, which leaves out the progress bar handling or the bar
                // visualizer.
                _hostGrid = hostGrid;
                _barHostGrid = barHostGrid;
                _progressBar = progressBar;

                //スペクトラム描画用
                _spectrumContainer = new Canvas();
                _hostGrid.Children.Add(_spectrumContainer);
                _fftAnalyzer = new FftAnalyzer();
                _visualizer = new SpectrumVisualizer(_spectrumContainer);

                if (_barHostGrid != null)
                {
                    _barSpectrumContainer = new Canvas();
                    _barHostGrid.Children.Add(_barSpectrumContainer);
                    _barVisualizer = new BarSpectrumVisualizer(_barSpectrumContainer);
                    // Keeps the bar canvas the size of its grid; see OnBarGridSizeChanged.
                    _barHostGrid.SizeChanged += OnBarGridSizeChanged;
                }

                if (progressBar != null)
                {
                    //経過時間描画設定
                    InitializeProgressBar();
                }

                //タイマー設定
                _positionTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(25) // 40fps
                };
                // The timer is created stopped. StartPlayback starts it, and CheckPlaybackStopped,
                // Stop and ReleaseAudioResources stop it.
                _positionTimer.Tick += OnPositionTimerTick;

                //描画対象ウィンドウのサイズ変更イベント
                _hostGrid.SizeChanged += OnContainerSizeChanged;
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("MainAudioPlayer初期化エラー", ex));
            }
        }

        #endregion Public Constructors

        #region Public Events

        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 再生終了時のイベント
        /// </summary>
        public event EventHandler PlaybackFinished;

        /// <summary>
        /// エラー発生時のイベント
        /// </summary>
        public event EventHandler<Exception> ErrorOccurred;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// 音量 (0.0 - 100.0)
        /// </summary>
        public float Volume
        {
            get => _volume;
            set
            {
                try
                {
                    _volume = value;
                    if (_waveOut != null)
                    {
                        // The device takes volume as 0–1, so 50 becomes 0.5.
                        _waveOut.Volume = value / 100f;
                    }
                    OnPropertyChanged(nameof(Volume));
                }
                catch (Exception ex)
                {
                    OnErrorOccurred(new Exception("音量設定エラー", ex));
                }
            }
        }

        /// <summary>
        /// 現在の再生時間
        /// </summary>
        public TimeSpan CurrentTime => _mediaReader?.CurrentTime ?? TimeSpan.Zero;

        /// <summary>
        /// 総再生時間
        /// </summary>
        public TimeSpan TotalTime => _mediaReader?.TotalTime ?? TimeSpan.Zero;

        /// <summary>
        /// 再生中かどうか
        /// </summary>
        public bool IsPlaying => _waveOut?.PlaybackState == PlaybackState.Playing;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// ファイルを開く
        /// </summary>
        /// <param name="url">音声ファイルのパス</param>
        /// <param name="ct">キャンセル通知</param>
        public void PrepareFile(string url, CancellationToken ct = default(CancellationToken))
        {
            // A null or empty path returns without touching the file already loaded.
            if (string.IsNullOrEmpty(url)) return;

            // Set before the old device is stopped, so its PlaybackStopped event does not report
            // the old file as finished.
            _isLoadingFile = true;
            try
            {
                // リソースクリーンアップ
                ReleaseAudioResources();
                ct.ThrowIfCancellationRequested();
                PrepareWaveStream(url, ct);
                _currentUrl = url;
                // A new file may raise PlaybackFinished again.
                _playbackFinished = false;
            }
            catch (OperationCanceledException)
            {
                // The fields were already cleared above, so cancellation leaves no file loaded and
                // the caller still receives the exception.
                ReleaseAudioResources();
                throw;
            }
            finally
            {
                // Cleared whether loading succeeded, failed or was cancelled.
                _isLoadingFile = false;
            }
        }

        /// <summary>
        /// 再生開始
        /// </summary>
        public void StartPlayback()
        {
            try
            {
                if (_waveOut == null) return;

                // 終了済みなら先頭から
                if (_mediaReader != null)
                {
                    // Being within 0.1 s of the end counts as finished. For a 180 s file, a
                    // position of 179.95 s restarts from 0 before playing.
                    if (_mediaReader.CurrentTime.TotalSeconds >=
                        _mediaReader.TotalTime.TotalSeconds - 0.1)
                    {
                        // A zero-length reader is not rewound and is played as it is.
                        if (_mediaReader.TotalTime.TotalSeconds > 0)
                        {
                            _mediaReader.CurrentTime = TimeSpan.Zero;
                            if (_progressBar != null)
                            {
                                _progressBar.Value = 0;
                            }

                            _playbackFinished = false;
                            OnPropertyChanged(nameof(CurrentTime));
                        }
                    }
                }

                _waveOut.Play();

                //タイマースタート
                if (!_positionTimer.IsEnabled)
                {
                    // The timer may have been stopped at the end of the file or by a release, so
                    // it is restarted here.
                    _positionTimer.Start();
                }

                OnPropertyChanged(nameof(IsPlaying));
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("再生エラー", ex));
            }
        }

        /// <summary>
        /// 再生(継ぎ足し)
        /// </summary>
        public void Play()
        {
            // Same as StartPlayback.
            this.StartPlayback();
        }

        /// <summary>
        /// オーディオ設定
        /// </summary>
        /// <param name="url">音声ファイルのパス</param>
        /// <param name="ct">キャンセル通知</param>
        private void PrepareWaveStream(string url, CancellationToken ct)
        {
            MediaFoundationReader mediaReader = null;
            WaveOutEvent waveOutEvent = null;

            try
            {
                // The reader and device stay in locals until Init succeeds. A failure or
                // cancellation then disposes only these new objects and leaves the fields
                // unchanged.
                mediaReader = new MediaFoundationReader(url);
                ct.ThrowIfCancellationRequested();
                var sampleProvider = mediaReader.ToSampleProvider();

                // Sits between the decoded samples and the output device, so analysis sees what is
                // played, at the pace the device reads.
                var interceptor = new SampleInterceptor(sampleProvider, OnSampleProcessed);

                waveOutEvent = new WaveOutEvent();
                waveOutEvent.PlaybackStopped += (s, e) =>
                {
                    // Ignores a stop raised while a file is being swapped. It also ignores a stop
                    // from any device that is no longer current, such as one released by Stop or
                    // ReleaseAudioResources, since both clear _waveOut before stopping it.
                    if (_isLoadingFile || _waveOut != waveOutEvent)
                        return;

                    CheckPlaybackStopped();
                };
                waveOutEvent.Init(interceptor);
                // Applies the stored Volume, so a new file keeps the level set earlier.
                waveOutEvent.Volume = _volume / 100f;

                // The fields are set only after every step above has succeeded.
                _mediaReader = mediaReader;
                _waveOut = waveOutEvent;

                if (_progressBar != null)
                {
                    GuiUtils.Invoke(() => _progressBar.Value = 0, true);
                }

                OnPropertyChanged(nameof(TotalTime));
                OnPropertyChanged(nameof(CurrentTime));
            }
            catch
            {
                mediaReader?.Dispose();
                waveOutEvent?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 1サンプルを取得
        /// </summary>
        /// <param name="sample">サンプリング番号</param>
        private void OnSampleProcessed(float sample)
        {
            try
            {
                // Runs for each mono frame inside SampleInterceptor.Read, on the path that feeds
                // the output device.
                _fftAnalyzer?.AddSample(sample);
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("サンプル処理エラー", ex));
            }
        }

        /// <summary>
        /// スペクトラムの描画
        /// </summary>
        private void DrawSpectrum()
        {
            try
            {
                if (_fftAnalyzer != null && _visualizer != null)
                {
                    // GetSpectrum advances its smoothing on every call, so it is read once per
                    // tick and the same 32 values go to both visualizers.
                    var spectrum = _fftAnalyzer.GetSpectrum(32);
                    // Passing IsPlaying lets the visualizer fade out while paused, even though the
                    // timer keeps ticking.
                    _visualizer.DrawSpectrum(spectrum, IsPlaying);
                    _barVisualizer?.Draw(spectrum, IsPlaying);
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("スペクトラム描画エラー", ex));
            }
        }

        /// <summary>
        /// 経過時間描画用の初期化処理
        /// </summary>
        private void InitializeProgressBar()
        {
            try
            {
                _progressBar.Minimum = 0;
                _progressBar.Value = 0;

                // A click seeks; entering and leaving the bar switch the cursor.
                _progressBar.MouseLeftButtonDown += OnProgressBarMouseLeftButtonDown;
                _progressBar.MouseEnter += OnProgressBarMouseEnter;
                _progressBar.MouseLeave += OnProgressBarMouseLeave;
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("プログレスバー初期化エラー", ex));
            }
        }

        /// <summary>
        /// 経過時間バーの値を更新
        /// </summary>
        private void UpdateProgressBar()
        {
            try
            {
                if (_progressBar != null && _mediaReader != null)
                {
                    // The bar's value is measured in seconds of playback.
                    _progressBar.Value = _mediaReader.CurrentTime.TotalSeconds;
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("プログレスバー更新エラー", ex));
            }
        }

        /// <summary>
        /// 再生終了時に通知を送る処理
        /// </summary>
        private void CheckPlaybackStopped()
        {
            try
            {
                // There is nothing to report without a reader, after the end was already reported,
                // or while a file loads.
                if (_mediaReader == null || _playbackFinished || _isLoadingFile) return;

                // Uses the same 0.1 s margin as StartPlayback. A zero-length file never counts as
                // finished.
                if (_mediaReader.CurrentTime.TotalSeconds >=
                    _mediaReader.TotalTime.TotalSeconds - 0.1 &&
                    _mediaReader.TotalTime.TotalSeconds > 0)
                {
                    //終了通知済
                    _playbackFinished = true;

                    //タイマー停止
                    _positionTimer.Stop();
                    // Handlers run synchronously on whichever thread called this method: the timer
                    // tick or the PlaybackStopped event.
                    PlaybackFinished?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("再生終了チェックエラー", ex));
            }
        }

        /// <summary>
        /// 指定位置からの再生に変更
        /// </summary>
        /// <param name="time">再生位置</param>
        private void SetCurrentTime(TimeSpan time)
        {
            try
            {
                // A time outside 0 to TotalTime is dropped without any error being reported.
                if (_mediaReader != null && time >= TimeSpan.Zero && time <= _mediaReader.TotalTime)
                {
                    _mediaReader.CurrentTime = time;
                    OnPropertyChanged(nameof(CurrentTime));
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("シーク位置設定エラー", ex));
            }
        }

        /// <summary>
        /// 指定位置からの再生に変更
        /// </summary>
        /// <param name="seconds">秒数</param>
        public void Forward(int seconds = 10)
        {
            try
            {
                if (_mediaReader != null)
                {
                    // Clamped to the end, so 175 s of a 180 s file plus 10 gives 180 s. Unlike
                    // Rewind, this leaves _playbackFinished as it is.
                    var newTime = CurrentTime.Add(TimeSpan.FromSeconds(seconds));
                    if (newTime >= TotalTime)
                    {
                        newTime = TotalTime;
                    }
                    _mediaReader.CurrentTime = newTime;
                    OnPropertyChanged(nameof(CurrentTime));

                    if (_progressBar != null)
                    {
                        _progressBar.Value = newTime.TotalSeconds;
                    }
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("再生位置設定エラー", ex));
            }
        }

        /// <summary>
        /// 指定位置からの再生に変更
        /// </summary>
        /// <param name="seconds">秒数</param>
        public void Rewind(int seconds = 10)
        {
            try
            {
                if (_mediaReader != null)
                {
                    // Clamped at zero, so 4 s minus 10 gives 0.
                    var newTime = CurrentTime.Subtract(TimeSpan.FromSeconds(seconds));
                    if (newTime < TimeSpan.Zero)
                    {
                        newTime = TimeSpan.Zero;
                    }
                    _mediaReader.CurrentTime = newTime;
                    // Moving back makes the end reachable again, so the finished notice can fire
                    // again.
                    _playbackFinished = false;
                    OnPropertyChanged(nameof(CurrentTime));

                    if (_progressBar != null)
                    {
                        _progressBar.Value = newTime.TotalSeconds;
                    }
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("再生位置設定エラー", ex));
            }
        }

        /// <summary>
        /// 一時停止
        /// </summary>
        public void Pause()
        {
            try
            {
                if (_waveOut != null)
                {
                    // The timer keeps running, so the visualizer receives IsPlaying false and
                    // fades out rather than freezing.
                    _waveOut.Pause();
                    OnPropertyChanged(nameof(IsPlaying));
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("一時停止エラー", ex));
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            try
            {
                _positionTimer?.Stop();

                // The fields are cleared before the device is stopped, so its PlaybackStopped
                // handler finds it no longer current and returns. This runs on the calling thread,
                // whereas ReleaseAudioResources goes through the dispatcher.
                var waveOut = _waveOut;
                var reader = _mediaReader;

                _waveOut = null;
                _mediaReader = null;
                // Together with the cleared reader, this makes CheckPlaybackStopped do nothing
                // until another file is prepared.
                _playbackFinished = true;

                // As in ReleaseAudioResources, the device is stopped before the reader is disposed
                // so the playback thread stops reading from the stream first.
                waveOut?.Stop();
                reader?.Dispose();
                // From here on, StartPlayback returns early until PrepareFile loads a file again.
                waveOut?.Dispose();

                if (_progressBar != null)
                {
                    _progressBar.Value = 0;
                }

                OnPropertyChanged(nameof(IsPlaying));
                OnPropertyChanged(nameof(CurrentTime));
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("停止エラー", ex));
            }
        }

        /// <summary>
        /// リソースの解放
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Releases the device and reader the same way PrepareFile does, and also stops the
                // timer.
                ReleaseAudioResources();
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("Dispose処理エラー", ex));
            }
        }

        /// <summary>
        /// 描画対象ウィンドウのコンポーネントサイズ変更
        /// </summary>
        /// <param name="sender">描画対象ウィンドウ</param>
        /// <param name="e">サイズ変更</param>
        private void OnBarGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The visualizers skip drawing while their canvas has zero size, so the canvas is
                // kept the size of the grid.
                _barSpectrumContainer.Width = _barHostGrid.ActualWidth;
                _barSpectrumContainer.Height = _barHostGrid.ActualHeight;
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("バーコンテナサイズ変更エラー", ex));
            }
        }

        /// <summary>
        /// 再生終了時に通知を送る処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生元</param>
        private void OnPositionTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Each tick draws, moves the bar, then checks for the end, which may stop the
                // timer. The notifications follow, so bindings see the new position about 40 times
                // a second.
                DrawSpectrum();
                UpdateProgressBar();
                CheckPlaybackStopped();
                OnPropertyChanged(nameof(CurrentTime));
                OnPropertyChanged(nameof(TotalTime));
                OnPropertyChanged(nameof(IsPlaying));
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("タイマー処理エラー", ex));
            }
        }

        /// <summary>
        /// 描画対象ウィンドウのコンポーネントサイズ変更
        /// </summary>
        /// <param name="sender">描画対象ウィンドウ</param>
        /// <param name="e">サイズ変更</param>
        private void OnContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                _spectrumContainer.Width = _hostGrid.ActualWidth;
                _spectrumContainer.Height = _hostGrid.ActualHeight;
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("コンテナサイズ変更エラー", ex));
            }
        }

        /// <summary>
        /// プログレスバー押下処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント詳細</param>
        private void OnProgressBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is ProgressBar progressBar && _mediaReader != null)
                {
                    // The click position as a share of the bar width is scaled to the track
                    // length: 100 px on a 400 px bar of a 200 s file seeks to 50 s. The bar itself
                    // moves on the next tick.
                    var clickPosition = e.GetPosition(progressBar).X;
                    var percentage = clickPosition / progressBar.ActualWidth;
                    var seekTime = percentage * _mediaReader.TotalTime.TotalSeconds;

                    SetCurrentTime(TimeSpan.FromSeconds(seekTime));
                }
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("プログレスバークリックエラー", ex));
            }
        }

        /// <summary>
        /// プログレスバーマウスオーバー処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント詳細</param>
        private void OnProgressBarMouseEnter(object sender, MouseEventArgs e)
        {
            // A hand cursor marks the bar as clickable while the mouse is over it.
            _progressBar.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// プログレスバーマウスリーブ処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント詳細</param>
        private void OnProgressBarMouseLeave(object sender, MouseEventArgs e)
        {
            _progressBar.Cursor = Cursors.Arrow;
        }

        private void ReleaseAudioResources()
        {
            try
            {
                // Runs synchronously on the application dispatcher, which owns the timer. If there
                // is no current Application, nothing is released.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    _positionTimer?.Stop();

                    var waveOut = _waveOut;
                    var mediaReader = _mediaReader;

                    // Cleared before Stop, so the old device's PlaybackStopped handler sees that
                    // it is no longer current.
                    _waveOut = null;
                    _mediaReader = null;

                    // The device is stopped before the reader is disposed, so playback stops
                    // reading first; the device itself is disposed last.
                    waveOut?.Stop();
                    mediaReader?.Dispose();

                    waveOut?.Dispose();
                }, DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("オーディオリソース解放エラー", ex));
            }
        }


        /// <summary>
        /// プロパティの描画を更新
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        private void OnPropertyChanged(string propertyName)
        {
            try
            {
                // An exception in a handler is reported through ErrorOccurred instead of escaping
                // the setter or the timer tick.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception ex)
            {
                OnErrorOccurred(new Exception("プロパティ変更通知エラー", ex));
            }
        }

        /// <summary>
        /// エラー発生時のイベント通知
        /// </summary>
        /// <param name="exception">エラー情報</param>
        private void OnErrorOccurred(Exception exception)
        {
            try
            {
                // Handler exceptions are swallowed, so reporting an error never throws out of the
                // catch blocks that call this method.
                ErrorOccurred?.Invoke(this, exception);
            }
            catch
            {
                // イベント発生時のエラーは無視
            }
        }

        #endregion Public Methods
    }
}
