using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DalmeLio.Browser.Controls;

public partial class BrowserBusyIndicator
{
  private DispatcherTimer _timer;

  public BrowserBusyIndicator()
  {
    InitializeComponent();
    InitializeTimer();
  }

  /// <summary>
  /// Create Timer to show message until it slowness persists.
  /// </summary>
  private void InitializeTimer()
  {
    // The close button appears only after loading has stayed visible for 15 seconds.
    _timer = new DispatcherTimer() {Interval = TimeSpan.FromSeconds(15)};
    _timer.Tick += TimerOnTick;
  }

  /// <summary>
  /// Stop Timer and show message.
  /// </summary>
  private void TimerOnTick(object sender, EventArgs e)
  {
    // Stopped so the tick fires only once per visible period.
    _timer.Stop();
    CloseButton.Visibility = Visibility.Visible;
  }

  /// <summary>
  /// Start timer if user is stock on loading. Otherwise it stops timer and hides the message.
  /// </summary>
  private void BrowserBusyIndicator_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    // Stop followed by Start restarts the full 15-second interval each time the indicator becomes
    // visible.
    if (IsVisible)
    {
      // Hide message and start timer
      CloseButton.Visibility = Visibility.Collapsed;
      _timer.Stop();
      _timer.Start();
    }
    else
    {
      // Stop timer and hide message
      _timer.Stop();
      CloseButton.Visibility = Visibility.Collapsed;
    }
  }
}
