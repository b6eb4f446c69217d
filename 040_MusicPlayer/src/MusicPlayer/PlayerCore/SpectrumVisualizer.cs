/*
 * Draws a circular spectrum display, clearing a canvas and rebuilding its shapes on every
 * DrawSpectrum call. From back to front it adds a background ellipse, three closed outlines whose
 * radius bulges with the spectrum, a fixed inner ring and, when the sound is strong enough, a
 * centre dot. Sizes and opacities scale with a strength value, the mean of the first 16 spectrum
 * entries. A change in play state starts a half-second opacity fade on the canvas. While stopped,
 * the shapes are drawn from a zeroed spectrum with zero strength. Brushes come from resources, and
 * a missing brush throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MusicPlayer.PlayerCore
{
    public class SpectrumVisualizer
    {
        private readonly Canvas _canvas;
        private double _opacity = 1.0;
        /// <summary>
        /// Starts true, so the first call with isPlaying false fades out and the first call with
        /// true starts no animation.
        /// </summary>
        private bool _isPlaying = true;
        public SpectrumVisualizer(Canvas canvas)
        {
            _canvas = canvas;
            // Canvas自体の背景は透明のまま
            canvas.Background = Brushes.Transparent;
        }
        private Brush GetBrush(string key)
        {
            // TryFindResource searches the canvas's element tree and then the application
            // resources.
            if (_canvas.TryFindResource(key) is Brush brush)
            {
                return brush;
            }
            // The exception leaves DrawSpectrum, and MainAudioPlayer.DrawSpectrum catches it and
            // reports it through ErrorOccurred.
            throw new InvalidOperationException(
                $"Required brush resource '{key}' not found in application.");
        }
        public void DrawSpectrum(double[] spectrum, bool isPlaying)
        {
            // Nothing is drawn before layout gives the canvas a size; MainAudioPlayer keeps the
            // canvas the size of its grid.
            if (_canvas.ActualWidth == 0 || _canvas.ActualHeight == 0) return;

            // 再生状態が変化した時のみアニメーション開始
            if (_isPlaying != isPlaying)
            {
                _isPlaying = isPlaying;
                StartOpacityAnimation(isPlaying);
            }

            // 停止中は低い値の配列を使用
            if (!isPlaying)
            {
                // With strength 0 as well, the outlines sit at their base radii and the centre dot
                // is hidden.
                spectrum = new double[16];
            }

            // アニメーション:フェードアウト中、もしくは再生中は描画を続ける
            if (isPlaying || _opacity > 0.01)
            {
                // Every call rebuilds from scratch, so the canvas only ever shows shapes from the
                // latest spectrum.
                _canvas.Children.Clear();

                double centerX = _canvas.ActualWidth / 2;
                double centerY = _canvas.ActualHeight / 2;
                double playingStrength = isPlaying ? GetPlayingStrength(spectrum) : 0;

                DrawConcentricCircles(centerX, centerY, playingStrength, spectrum);
            }
        }

        /// <summary>
        /// 不透明度アニメーション処理
        /// </summary>
        /// <param name="isPlaying">再生中を判定するフラグ</param>
        private void StartOpacityAnimation(bool isPlaying)
        {
            // Only To is set, so the fade starts from the canvas's current opacity, and a reversal
            // mid-fade continues from where it is.
            var animation = new DoubleAnimation
            {
                To = isPlaying ? 1.0 : 0.0,
                Duration = TimeSpan.FromSeconds(0.5),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            // After fading in, one frame is drawn as playing from a zeroed spectrum; its strength
            // is 0, so the shapes show at rest size.
            animation.Completed += (sender, e) =>
            {
                if (isPlaying)
                {
                    DrawSpectrum(new double[32], true);
                }
            };
            _canvas.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        private double GetPlayingStrength(double[] spectrum)
        {
            // Null or empty input gives 0.
            if (spectrum == null || spectrum.Length == 0) return 0;

            double sum = 0;
            // Averages up to the first 16 entries, the lower half of a 32-bar spectrum. Sixteen
            // values of 0.5 give 0.5.
            for (int i = 0; i < Math.Min(16, spectrum.Length); i++)
            {
                sum += spectrum[i];
            }

            return sum / Math.Min(16, spectrum.Length);
        }

        private void DrawConcentricCircles(double centerX, double centerY, double playingStrength, double[] spectrum)
        {
            // 背景円
            DrawCircle(centerX, centerY, playingStrength);

            // スペクトラム可視化円群
            DrawSpectrumCircles(centerX, centerY, playingStrength, spectrum);

            DrawInnerCircles(centerX, centerY, playingStrength);

            // 中心の点
            if (playingStrength > 0.4)
            {
                // Drawn only above strength 0.4. Its diameter, 48×(0.5+0.5×strength), is 33.6 at
                // that threshold and 48 at strength 1.
                DrawCenterDot(centerX, centerY, playingStrength);
            }
        }

        private void DrawCircle(double centerX, double centerY, double playingStrength)
        {
            // The diameter grows from 64 to 94 as strength goes from 0 to 1. An opacity of
            // 0.7×strength makes it invisible while stopped.
            var backgroundCircle = new Ellipse
            {
                Width = 64 + playingStrength * 30,
                Height = 64 + playingStrength * 30,
                Fill = GetBrush(MusicPlayerConfig.V_BackgroundCircleBrushName),
                Opacity = playingStrength * 0.7 * _opacity
            };
            SetCircleCenter(backgroundCircle, centerX, centerY);
            _canvas.Children.Add(backgroundCircle);
        }

        private void DrawSpectrumCircles(double centerX, double centerY, double playingStrength, double[] spectrum)
        {
            // スペクトラム円描画
            if (spectrum == null) return;

            // Outline i has a base radius of 32 − 4i, giving 32, 28 and 24 px.
            double baseRadius = 32; // 基本半径
            int circleCount = 3; // 3つの適応的円

            for (int circleIndex = 0; circleIndex < circleCount; circleIndex++)
            {
                var adaptivePath = CreateAdaptivePath(centerX, centerY, baseRadius, circleIndex, spectrum, playingStrength);

                // Opacity falls through 0.7, 0.55 and 0.4 from the outer to the inner outline,
                // each raised by 0.3×strength. The brushes V_SpectrumCircle1Brush to
                // V_SpectrumCircle3Brush must exist.
                var circle = new System.Windows.Shapes.Path
                {
                    Data = adaptivePath,
                    Fill = GetBrush($"V_SpectrumCircle{circleIndex + 1}Brush"),
                    Opacity = (0.7 - circleIndex * 0.15 + playingStrength * 0.3) * _opacity
                };

                _canvas.Children.Add(circle);
            }
        }
        private PathGeometry CreateAdaptivePath(double centerX, double centerY, double baseRadius,
                                              int circleIndex, double[] spectrum, double playingStrength)
        {
            var adaptivePath = new PathGeometry();
            var figure = new PathFigure();

            // 基準円
            double rhythmRadius = baseRadius - (circleIndex * 4);

            // 適応的半径計算
            int pointCount = 128;
            var points = new Point[pointCount];

            for (int i = 0; i < pointCount; i++)
            {
                double angle = (double)i / pointCount * 2 * Math.PI;

                // スペクトラムから半径を取得
                double spectrumIndex = (double)i / pointCount * spectrum.Length;
                // Each of the 128 points maps its angle to a position along the spectrum and
                // blends the two nearest entries. With 32 entries, point 10 sits at 2.5 and takes
                // half of entries 2 and 3. The modulo makes point 127 blend entry 31 with entry 0.
                int fftIndex = (int)Math.Floor(spectrumIndex) % spectrum.Length;
                int nextFftIndex = (int)Math.Ceiling(spectrumIndex) % spectrum.Length;
                double fftMagnitude = spectrumIndex - Math.Floor(spectrumIndex);

                double spectrumValue = spectrum[fftIndex] * (1 - fftMagnitude) + spectrum[nextFftIndex] * fftMagnitude;

                // 適応的な半径調整
                double adaptiveOffset = spectrumValue * (8 - circleIndex * 2) * (1 + 0.3 * Math.Sin(angle * (1 + circleIndex * 0.5))) * playingStrength;

                // The bulge is value × (8 − 2i) × (1 + 0.3·sin(angle·(1+0.5i))) × strength. For
                // the outer outline at angle 0, with value 1 and strength 1, it adds 8 px; zero
                // strength leaves a plain circle.
                double x = centerX + ((rhythmRadius + adaptiveOffset) * Math.Cos(angle));
                double y = centerY + ((rhythmRadius + adaptiveOffset) * Math.Sin(angle));

                points[i] = new Point(x, y);
            }

            // ベジェ曲線で滑らかに接続
            figure.StartPoint = points[0];

            for (int i = 1; i < pointCount; i++)
            {
                Point controlPoint = new Point(
                    (points[i - 1].X + points[i].X) / 2,
                    (points[i - 1].Y + points[i].Y) / 2
                );

                figure.Segments.Add(new QuadraticBezierSegment(controlPoint, points[i], true));
            }

            // 最後の点から最初の点
            Point finalControlPoint = new Point(
                (points[pointCount - 1].X + points[0].X) / 2,
                (points[pointCount - 1].Y + points[0].Y) / 2
            );
            // The closing segment returns to the start point, and IsClosed makes the figure
            // fillable.
            figure.Segments.Add(new QuadraticBezierSegment(finalControlPoint, points[0], true));

            figure.IsClosed = true;
            adaptivePath.Figures.Add(figure);

            return adaptivePath;
        }

        /// <summary>
        /// Fixed at 56 px (radius 28) and drawn over the outlines; only its opacity, 0.8 to 1.0,
        /// follows strength.
        /// </summary>
        private void DrawInnerCircles(double centerX, double centerY, double playingStrength)
        {
            // 内部円群(変化なし)
            var innerCircle = new Ellipse
            {
                Width = 56,
                Height = 56,
                Fill = GetBrush(MusicPlayerConfig.V_InnerCircleBrushName),
                Stroke = GetBrush(MusicPlayerConfig.V_InnerCircleStrokeBrushName),
                StrokeThickness = 1.5,
                Opacity = (0.8 + playingStrength * 0.2) * _opacity
            };
            SetCircleCenter(innerCircle, centerX, centerY);
            _canvas.Children.Add(innerCircle);
        }

        private void DrawCenterDot(double centerX, double centerY, double playingStrength)
        {
            // 中心の点
            var centerDot = new Ellipse
            {
                Width = 48 * (0.5 + playingStrength * 0.5),
                Height = 48 * (0.5 + playingStrength * 0.5),
                Fill = GetBrush(MusicPlayerConfig.V_CenterDotBrushName),
                Opacity = playingStrength * 0.8 * _opacity
            };
            SetCircleCenter(centerDot, centerX, centerY);
            _canvas.Children.Add(centerDot);
        }

        private void SetCircleCenter(Shape shape, double centerX, double centerY)
        {
            // Ellipses are positioned by their Width and Height, so offsetting by half centres
            // them. Paths need no offset because their points are already canvas coordinates.
            Canvas.SetLeft(shape, centerX - shape.Width / 2);
            Canvas.SetTop(shape, centerY - shape.Height / 2);
        }
    }
}
