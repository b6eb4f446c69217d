/*
 * The same icon control with brushes exposed as dependency properties for binding or styling,
 * except that construction is not timed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalmeLio.Browser.Controls {
    public partial class FileIconWithAdornerSelectionless : UserControl {
        public FileIconWithAdornerSelectionless( ) {
            InitializeComponent( );
        }

        /// <summary>
        /// The default background brush is parsed once, at registration, and shared by every
        /// instance that leaves the property unset.
        /// </summary>
        public static readonly DependencyProperty IconBackgroundProperty =
            DependencyProperty.Register( "IconBackground", typeof( Brush ), typeof( FileIconWithAdornerSelectionless ),
                new PropertyMetadata( (SolidColorBrush)new BrushConverter( ).ConvertFrom( "#F5F8FA" ) ) );
        /// <summary>
        /// The fold default is likewise one parsed brush shared across instances.
        /// </summary>
        public static readonly DependencyProperty FoldBrushProperty =
            DependencyProperty.Register( "FoldBrush", typeof( Brush ), typeof( FileIconWithAdornerSelectionless ),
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
