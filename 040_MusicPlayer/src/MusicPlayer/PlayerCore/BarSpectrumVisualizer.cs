/*
 * Draws 40 rounded bars on a WPF canvas from a spectrum array, creating the rectangles once and
 * resizing them on every call. Each bar samples one bin, clamps it to 0..1 and rescales it above a
 * 0.25 floor to get height and opacity. When the playing flag changes, the whole canvas fades in
 * or out.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MusicPlayer.PlayerCore
{
	public class BarSpectrumVisualizer
	{
		private const int BarCount = 40;
		private readonly Canvas _canvas;
		private readonly Rectangle[] _bars = new Rectangle[BarCount];
		private bool _initialized;
		/// <summary>
		/// Starts true, so a first Draw while stopped fades the canvas out and a first Draw while
		/// playing does nothing.
		/// </summary>
		private bool _lastIsPlaying = true;

		public BarSpectrumVisualizer(Canvas canvas)
		{
			_canvas = canvas;
			canvas.Background = Brushes.Transparent;
		}

		private Brush GetBrushResource(string key)
		{
			var brush = _canvas.TryFindResource(key) as Brush;
			if (brush == null)
				throw new InvalidOperationException(ResourceStrings.DecodeString(-427412289) + key + ResourceStrings.DecodeString(-427412385));
			return brush;
		}

		public void Draw(double[] spectrum, bool isPlaying)
		{
			// Nothing is created or sized until layout gives the canvas a nonzero size.
			if (_canvas.ActualWidth == 0 || _canvas.ActualHeight == 0) return;

			// Create the bars on first use
			InitializeBars();

			// Check playing state changed from last time (required to update bar opacity)
			if (_lastIsPlaying != isPlaying)
			{
				_lastIsPlaying = isPlaying;
				AnimateBarOpacity(isPlaying);
			}

			// Create default spectrum data ("stupid" bars ...) when playback is stopped
			if (!isPlaying || spectrum == null || spectrum.Length == 0)
			{
				spectrum = new double[BarCount];
			}

			const double minSignalFloor = 0.25;
			const int barCount = BarCount;

			double canvasWidth = _canvas.ActualWidth;
			double canvasHeight = _canvas.ActualHeight;

			double barStep = canvasWidth / barCount;
			double barWidth = Math.Max(2, barStep * 0.5);
			double radius = barWidth / 2;
			int lastBinIndex = spectrum.Length - 1;

			for (int i = 0; i < barCount; i++)
			{
				// Spreads the bars over every bin: with 512 bins, bar 0 reads bin 0, bar 20 reads
				// 20*511/39 = 262, bar 39 reads 511; a one-bin array feeds bin 0 to all bars.
				int fftIndex = (lastBinIndex > 0) ? (i * lastBinIndex / (barCount - 1)) : 0;
				double val = spectrum[fftIndex];
				if (val < 0) val = 0;
				if (val > 1) val = 1;

				// Values up to 0.25 give 0 and 1 gives 1, so 0.625 gives 0.5; height spans 1.5 up
				// to the full canvas height.
				double normalized = (val - minSignalFloor) / (1.0 - minSignalFloor);
				if (normalized < 0) normalized = 0;
				double height = 1.5 + normalized * (canvasHeight - 1.5);

				var bar = _bars[i];
				bar.Width = barWidth;
				bar.Height = height;
				bar.RadiusX = radius;
				bar.RadiusY = radius;
				Canvas.SetLeft(bar, i * barStep + (barStep - barWidth) / 2);
				Canvas.SetTop(bar, canvasHeight - height);
				// Per-bar opacity stays within 0.3 to 0.7, apart from the canvas-wide fade.
				bar.Opacity = 0.3 + (normalized * 0.4);
			}
		}

		private void InitializeBars()
		{
			if (_initialized) return;
			// If the brush is missing this throws before any bar is added and _initialized stays
			// false, so each later Draw tries again.
			var brush = GetBrushResource(ResourceStrings.DecodeString(-427412375));
			for (int i = 0; i < BarCount; i++)
			{
				var bar = new Rectangle
				{
					Fill = brush,
					IsHitTestVisible = false
				};
				_bars[i] = bar;
				_canvas.Children.Add(bar);
			}
			_initialized = true;
		}

		private void AnimateBarOpacity(bool isPlaying)
		{
			var animation = new DoubleAnimation()
			{
				To = isPlaying ? 1.0 : 0.0,
				Duration = TimeSpan.FromSeconds(0.5),
				EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
			};

			_canvas.BeginAnimation(UIElement.OpacityProperty, animation);
		}
	}
}
