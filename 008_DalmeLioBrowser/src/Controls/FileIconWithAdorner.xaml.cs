/*
 * A XAML icon control whose background and fold brushes are dependency properties, so markup can
 * bind or style them, with construction timed by a PerfProbe scope.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NeatView.Misc;

namespace DalmeLio.Browser.Controls {
    public partial class FileIconWithAdorner : UserControl {
        public FileIconWithAdorner( ) {
            // The using block disposes the measurement scope right after InitializeComponent, so
            // only the XAML load is timed.
            using( PerfProbe.Measure( "Browser/FileIconWithAdorner.ctor" ) ) InitializeComponent( );
        }

        /// <summary>
        /// The default brush is parsed from its hex text once, at registration, and every instance
        /// that sets no value of its own shares it.
        /// </summary>
        public static readonly DependencyProperty IconBackgroundProperty =
            DependencyProperty.Register( "IconBackground", typeof( Brush ), typeof( FileIconWithAdorner ),
                new PropertyMetadata( (SolidColorBrush)new BrushConverter( ).ConvertFrom( "#F5F8FA" ) ) );
        /// <summary>
        /// The fold default is also parsed once and shared by all instances that don't override it.
        /// </summary>
        public static readonly DependencyProperty FoldBrushProperty =
            DependencyProperty.Register( "FoldBrush", typeof( Brush ), typeof( FileIconWithAdorner ),
                new PropertyMetadata( (SolidColorBrush)new BrushConverter( ).ConvertFrom( "#D2D7DB" ) ) );

        public Brush IconBackground {
            get {
                return (Brush)GetValue( IconBackgroundProperty );
            }
            set {
                SetValue( IconBackgroundProperty, value );
            }
        }

        public Brush FoldBrush {
            get {
                return (Brush)GetValue( FoldBrushProperty );
            }
            set {
                SetValue( FoldBrushProperty, value );
            }
        }
    }
}
