using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NeatView.Controls
{
    /// <summary>
    /// An indeterminate busy indicator: an arc that spins while the control is visible. The arc
    /// colour is <see cref="Control.Foreground"/>, its width <see cref="StrokeThickness"/>.
    /// </summary>
    public class CircularProgressBar : Control
    {
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register(nameof(StrokeThickness), typeof(double), typeof(CircularProgressBar), new PropertyMetadata(3.0));

        static CircularProgressBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(typeof(CircularProgressBar)));
            WidthProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(32.0));
            HeightProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(32.0));
            IsHitTestVisibleProperty.OverrideMetadata(typeof(CircularProgressBar), new UIPropertyMetadata(false));
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }
}
