using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DalmeLio.Recording.Core
{
	/// <summary>
	/// The seconds before a recording starts, counted down in a small window in the middle of the
	/// screen; it closes itself and then calls back.
	/// </summary>
	public class CountdownWindow : Window
	{
		readonly TextBlock _text = new TextBlock
		{
			FontSize = 72,
			FontWeight = FontWeights.Bold,
			Foreground = Brushes.White,
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center
		};
		readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
		readonly Action _onDone;
		int _remaining;

		CountdownWindow(int seconds, Action onDone)
		{
			_remaining = seconds;
			_onDone = onDone;
			WindowStyle = WindowStyle.None;
			AllowsTransparency = true;
			ResizeMode = ResizeMode.NoResize;
			Background = Brushes.Transparent;
			Topmost = true;
			ShowInTaskbar = false;
			ShowActivated = false;
			IsHitTestVisible = false;
			Width = 160;
			Height = 160;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			Content = new Border
			{
				CornerRadius = new CornerRadius(80),
				Background = new SolidColorBrush(Color.FromArgb(0xB0, 0x20, 0x20, 0x20)),
				Child = _text
			};
			_text.Text = _remaining.ToString();
			_timer.Tick += Timer_Tick;
		}

		/// <summary>Shows the countdown; onDone runs once it has ended and the window is gone.</summary>
		public static void Run(int seconds, Action onDone)
		{
			if (seconds <= 0)
			{
				onDone?.Invoke();
				return;
			}
			var window = new CountdownWindow(seconds, onDone);
			window.Show();
			window._timer.Start();
		}

		void Timer_Tick(object sender, EventArgs e)
		{
			_remaining--;
			if (_remaining > 0)
			{
				_text.Text = _remaining.ToString();
				return;
			}
			_timer.Stop();
			Close();
			_onDone?.Invoke();
		}
	}
}
