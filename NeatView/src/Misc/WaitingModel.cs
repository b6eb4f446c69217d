using System.Threading;
using GalaSoft.MvvmLight;

namespace NeatView.Misc
{
    /// <summary>
    /// The application-wide "waiting" state (a wait cursor or indicator bound to IsWaiting).
    /// StartTimer ends the waiting after the given time unless it is started again.
    /// </summary>
    public sealed class WaitingModel : ObservableObject
    {
        private bool _isWaiting;
        private Timer _timer;

        public static WaitingModel Instance { get; } = new WaitingModel();

        private WaitingModel()
        {
        }

        public bool IsWaiting
        {
            get => _isWaiting;
            set
            {
                if (_isWaiting == value)
                    return;
                _isWaiting = value;
                RaisePropertyChanged(nameof(IsWaiting));
            }
        }

        public void StartTimer(int milliseconds)
        {
            lock (this)
            {
                _timer?.Dispose();
                _timer = new Timer(_ => GuiUtils.Invoke(() => IsWaiting = false), null, milliseconds, Timeout.Infinite);
            }
        }
    }
}
