/*
 * Renders a browser item's icon, which is a pooled vector FlatIcon picked by extension, a raster
 * image or a folder's own icon, optionally with a badge in the bottom-right corner. Setting File
 * drives the work. UpdateContent chooses an icon key or custom icon, hands the old pooled visual
 * back to a static per-key free list, and builds the new content. FinishIconUpdate then applies
 * the explicit or automatic tint and the white selected-state repaint. Changes to Color,
 * CustomFolderIconColor, BadgeColor and IsSelected only re-tint the current visuals, while the
 * other options take effect at the next File change.
 */
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using NeatView.Controls;
using NeatView.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalmeLio.Browser.Controls {
    public partial class ItemIcon : ContentControl {
        /// <summary>
        /// Tint derived from the file type by LookupAutomaticBrush, used whenever Color is null.
        /// </summary>
        private Brush _automaticColor;
        /// <summary>
        /// One Image per control, reused for every ImageSource icon so that switching raster icons
        /// allocates nothing new.
        /// </summary>
        private Image _rasterIcon;
        /// <summary>
        /// Pool key of the FlatIcon now in _iconVisual, or null when the visual did not come from
        /// GetPooledOrNewIcon. ReturnInitialIcon needs this key to push the icon onto the right
        /// stack.
        /// </summary>
        private string _initialIconKey;
        /// <summary>
        /// True while the FlatIcon is repainted white for selection. It stops a second repaint or a
        /// second reset.
        /// </summary>
        private bool _painted;
        private UIElement _iconVisual;
        private UIElement _badgeVisual;
        /// <summary>
        /// Grid that holds the icon and the badge. It is created on first badge use and then kept,
        /// and its children are cleared on every rebuild.
        /// </summary>
        private Grid _composite;
        /// <summary>
        /// Mirrors whether OnSelfSizeChanged is attached, so SetBadgeRefresh never subscribes twice
        /// or removes a handler that isn't there.
        /// </summary>
        private bool _sizeChangedSubscribed;

        private static readonly BrushConverter s_brushConverter = new BrushConverter( );
        /// <summary>
        /// Frozen shared brushes: the default folder tint and the badge tint used when BadgeColor
        /// is null.
        /// </summary>
        private static readonly Brush s_folderBrush = MakeBrush( "#5BC8F3" );
        private static readonly Brush s_badgeBrush = MakeBrush( "#F377B4" );

        public static readonly DependencyProperty ShowDefaultFileIconProperty =
            DependencyProperty.Register( "ShowDefaultFileIcon", typeof( bool ), typeof( ItemIcon ), new PropertyMetadata( false ) );

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register( "Color", typeof( Brush ), typeof( ItemIcon ), new PropertyMetadata( null ) );

        public static readonly DependencyProperty ShowCustomFolderIconIfAvailableProperty =
            DependencyProperty.Register( "ShowCustomFolderIconIfAvailable", typeof( bool ), typeof( ItemIcon ),
                                         new PropertyMetadata( true ) );

        public static readonly DependencyProperty ShowFolderBadgeProperty =
            DependencyProperty.Register( "ShowFolderBadge", typeof( bool ), typeof( ItemIcon ), new PropertyMetadata( false ) );

        public static readonly DependencyProperty BadgeColorProperty =
            DependencyProperty.Register( "BadgeColor", typeof( Brush ), typeof( ItemIcon ), new PropertyMetadata( null ) );

        public static readonly DependencyProperty CustomFolderIconColorProperty =
            DependencyProperty.Register( "CustomFolderIconColor", typeof( Brush ), typeof( ItemIcon ),
                                         new PropertyMetadata( null ) );

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register( "IsSelected", typeof( bool ), typeof( ItemIcon ), new PropertyMetadata( false ) );

        public static readonly DependencyProperty FileProperty =
            DependencyProperty.Register( "File", typeof( object ), typeof( ItemIcon ), new PropertyMetadata( null ) );

        /// <summary>
        /// Free list shared by every ItemIcon, mapping each key to a stack of detached FlatIcons
        /// ready for reuse. ReturnInitialIcon caps each stack at 48.
        /// </summary>
        private static readonly Dictionary<string, Stack<FlatIcon>> s_iconFreeList = new Dictionary<string, Stack<FlatIcon>>( );

        /// <summary>
        /// Outsiders can only read this property. Only UpdateContent sets it, through this key.
        /// </summary>
        private static readonly DependencyPropertyKey HasCustomFolderIconKey =
            DependencyProperty.RegisterReadOnly( "HasCustomFolderIcon", typeof( bool ), typeof( ItemIcon ),
                                                 new PropertyMetadata( false ) );

        public static readonly DependencyProperty HasCustomFolderIconProperty = HasCustomFolderIconKey.DependencyProperty;

        /// <summary>
        /// Freezing lets one brush instance be shared by all controls and used from any thread.
        /// </summary>
        private static Brush MakeBrush( string hex ) {
            var brush = (Brush)s_brushConverter.ConvertFromString( hex );
            brush.Freeze( );
            return brush;
        }

        public bool ShowCustomFolderIconIfAvailable {
            get {
                return (bool)GetValue( ShowCustomFolderIconIfAvailableProperty );
            }
            set {
                SetValue( ShowCustomFolderIconIfAvailableProperty, value );
            }
        }

        public bool ShowFolderBadge {
            get {
                return (bool)GetValue( ShowFolderBadgeProperty );
            }
            set {
                SetValue( ShowFolderBadgeProperty, value );
            }
        }

        public Brush BadgeColor {
            get {
                return (Brush)GetValue( BadgeColorProperty );
            }
            set {
                SetValue( BadgeColorProperty, value );
            }
        }

        public Brush CustomFolderIconColor {
            get {
                return (Brush)GetValue( CustomFolderIconColorProperty );
            }
            set {
                SetValue( CustomFolderIconColorProperty, value );
            }
        }

        public bool IsSelected {
            get {
                return (bool)GetValue( IsSelectedProperty );
            }
            set {
                SetValue( IsSelectedProperty, value );
            }
        }

        public bool ShowDefaultFileIcon {
            get {
                return (bool)GetValue( ShowDefaultFileIconProperty );
            }
            set {
                SetValue( ShowDefaultFileIconProperty, value );
            }
        }

        public object File {
            get {
                return GetValue( FileProperty );
            }
            set {
                SetValue( FileProperty, value );
            }
        }

        public Brush Color {
            get {
                return (Brush)GetValue( ColorProperty );
            }
            set {
                SetValue( ColorProperty, value );
            }
        }

        protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e ) {
            // An explicit Color always takes precedence over the automatic tint.
            if( e.Property == ColorProperty ) {
                SetAutomaticColorIfAvailable( Color ?? _automaticColor );
            }
            else if( e.Property == CustomFolderIconColorProperty ) {
                // The custom folder color feeds LookupAutomaticBrush, so the automatic brush is
                // recomputed before it is applied.
                _automaticColor = LookupAutomaticBrush( );
                SetAutomaticColorIfAvailable( Color ?? _automaticColor );
            }
            else if( e.Property == BadgeColorProperty ) {
                ApplyBadgeColor( );
            }
            else if( e.Property == FileProperty && File != null ) {
                // A null File is ignored, so the previous icon stays on screen.
                using( PerfProbe.Measure( "Browser/ItemIcon.UpdateContent" ) ) UpdateContent( );
            }
            else if( e.Property == IsSelectedProperty ) {
                // Only FlatIcons can be repainted. The _painted flag makes repeated notifications
                // harmless: the sequence true, true, false paints once and resets once.
                FlatIcon iconToInvert = _iconVisual as FlatIcon;

                if( iconToInvert != null ) {
                    if( IsSelected && !_painted ) {
                        iconToInvert.ForceRepaint( Brushes.White );
                        _painted = true;
                    }
                    else if( !IsSelected && _painted ) {
                        iconToInvert.ResetColor( );
                        _painted = false;
                    }
                }
            }

            base.OnPropertyChanged( e );
        }

        private void UpdateContent( ) {
            BrowserItemViewModel vm = File as BrowserItemViewModel;
            // A drive root keeps its custom icon as the main icon even when badges are on.
            bool isRoot = vm != null && vm.Type == StorageEntryType.DriveRoot;

            object customIcon = null;

            if( vm != null && vm.IsDirectory ) {
                if( ShowCustomFolderIconIfAvailable || ShowFolderBadge ) {
                    customIcon = vm.FolderIcon;
                }
            }

            // The custom icon replaces the main icon for roots or when badges are off; otherwise
            // it becomes a badge. Example: a non-root folder with a FolderIcon and ShowFolderBadge
            // true gives false here, so iconSource is the folder icon, iconKey is
            // DirectoryIconKey, and a composite is built.
            bool useCustomFolderIcon = customIcon != null && ( isRoot || !ShowFolderBadge );
            // This is set before FinishIconUpdate because LookupAutomaticBrush reads
            // HasCustomFolderIcon.
            SetValue( HasCustomFolderIconKey, useCustomFolderIcon );

            object iconSource = useCustomFolderIcon ? null : customIcon;
            string iconKey = useCustomFolderIcon ? null : GetIconKey( vm );

            // The default icon is a fallback only for keyless items, such as a file with no
            // extension or a File that is not a file entry.
            if( iconKey == null && !useCustomFolderIcon && ShowDefaultFileIcon ) {
                iconKey = DefaultIconKey;
            }

            // When the pooled key is the same, there is no badge and that icon is still shown, the
            // visual is kept and only colors and selection are redone, with no pool traffic.
            if( iconKey != null && iconSource == null && iconKey == _initialIconKey ) {
                FlatIcon sameIcon = _iconVisual as FlatIcon;

                if( sameIcon != null && Content == sameIcon ) {
                    PerfProbe.Count( "ItemIcon.visual_reuse" );
                    FinishIconUpdate( );
                    return;
                }
            }

            // The order of teardown matters. Detaching from Content and from the grid first leaves
            // the icon parentless, so GetPooledOrNewIcon will accept it later. ReturnInitialIcon
            // must also run before _iconVisual is cleared, because it reads that field.
            Content = null;
            _composite?.Children.Clear( );
            ReturnInitialIcon( );
            _iconVisual = null;
            _badgeVisual = null;
            _painted = false;

            object icon = useCustomFolderIcon ? customIcon : GetIcon( iconKey );
            // The result is null when the key produced no icon or when the custom icon is neither
            // an ImageSource nor a UIElement.
            _iconVisual = BindableControl( icon );

            // Without a main visual the badge is dropped, and SetContent then sets Content to
            // null.
            if( iconSource != null && _iconVisual != null ) {
                SetBadgeContent( iconSource );
            }
            else {
                SetContent( );
            }

            FinishIconUpdate( );
        }

        private void FinishIconUpdate( ) {
            // On the reuse path the icon may still be painted white. Resetting it first means the
            // tint goes onto the unpainted icon, and the white repaint comes last if the item is
            // selected.
            FlatIcon iconToInvert = _iconVisual as FlatIcon;

            if( iconToInvert != null && _painted ) {
                iconToInvert.ResetColor( );
                _painted = false;
            }

            _automaticColor = LookupAutomaticBrush( );
            SetAutomaticColorIfAvailable( Color ?? _automaticColor );
            ApplyBadgeColor( );

            if( iconToInvert != null && IsSelected ) {
                iconToInvert.ForceRepaint( Brushes.White );
                _painted = true;
            }
        }

        private void SetContent( ) {
            Content = _iconVisual;
            // With no badge there is nothing to resize, so the SizeChanged handler is detached.
            SetBadgeRefresh( false );
        }

        private void SetBadgeContent( object badge ) {
            // A badge may be any UIElement, or an ImageSource wrapped in a new Image. Anything
            // else yields no badge and plain content.
            UIElement badgeVisual = badge as UIElement;

            if( !( badge is UIElement ) ) {
                ImageSource badgeSource = badge as ImageSource;
                badgeVisual = badgeSource == null ? null : new Image { Source = badgeSource };
            }

            _badgeVisual = badgeVisual;

            if( _badgeVisual == null ) {
                SetContent( );
                return;
            }

            _badgeVisual.SetValue( FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right );
            _badgeVisual.SetValue( FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Bottom );

            if( _composite == null ) {
                _composite = new Grid( );
            }

            // UpdateContent already cleared the children, so the grid holds exactly the icon and
            // then the badge, with the badge drawn on top.
            _composite.Children.Add( _iconVisual );
            _composite.Children.Add( _badgeVisual );

            Content = _composite;
            SetBadgeRefresh( true );
            // The badge is also sized now, because SizeChanged won't fire if the control already
            // has its final size.
            UpdateBadgeSize( );
        }

        private void SetBadgeRefresh( bool enabled ) {
            if( enabled == _sizeChangedSubscribed ) {
                return;
            }

            if( enabled ) {
                SizeChanged += OnSelfSizeChanged;
            }
            else {
                SizeChanged -= OnSelfSizeChanged;
            }

            _sizeChangedSubscribed = enabled;
        }

        private void OnSelfSizeChanged( object sender, SizeChangedEventArgs e ) {
            UpdateBadgeSize( );
        }

        private void UpdateBadgeSize( ) {
            FrameworkElement badge = _badgeVisual as FrameworkElement;

            if( badge == null ) {
                return;
            }

            // Before layout ActualHeight is 0, so the explicit Height is used instead. An unset
            // Height is NaN, and in that case sizing waits for SizeChanged.
            double size = ActualHeight > 0 ? ActualHeight : Height;

            if( double.IsNaN( size ) || size <= 0 ) {
                return;
            }

            // The badge is half the icon size with small right and bottom insets. Example: a size
            // of 32 gives a 16 by 16 badge with a right margin of 2.56 and a bottom margin of
            // 0.64.
            badge.Width = badge.Height = size * 0.5;
            badge.Margin = new Thickness( 0, 0, size * 0.08, size * 0.02 );
        }

        private UIElement BindableControl( object item ) {
            ImageSource raster = item as ImageSource;

            if( raster != null ) {
                if( _rasterIcon == null ) {
                    _rasterIcon = new Image( );
                }

                _rasterIcon.Source = raster;
                return _rasterIcon;
            }

            // Clearing the source stops the reused Image from holding the old bitmap when the new
            // icon isn't raster.
            if( _rasterIcon != null ) {
                _rasterIcon.Source = null;
            }

            // Anything other than a UIElement, including null, gives no visual.
            return item as UIElement;
        }

        private string GetIconKey( BrowserItemViewModel vm ) {
            // This parses as vm?.Model ?? (File as FileEntryBase): a view model's model wins, and
            // otherwise File may itself be an entry.
            FileEntryBase accountFile = vm?.Model ?? File as FileEntryBase;

            if( accountFile == null ) {
                return null;
            }

            if( accountFile.IsDirectory ) {
                return DirectoryIconKey;
            }

            string extension = CommonHelper.GetExtension( accountFile.Name );

            if( string.IsNullOrEmpty( extension ) ) {
                return null;
            }

            // Example: ".pdf" or "pdf" becomes "PDF". It is replaced by its alias if IconAliases
            // lists one, and then prefixed with IconsFlatIconPath.
            extension = extension.TrimStart( '.' ).ToUpper( );

            if( IconAliases.Aliases.TryGetValue( extension, out string alias ) ) {
                extension = alias;
            }

            return IconsFlatIconPath + extension;
        }

        private object GetIcon( string key ) {
            if( key == null ) {
                return null;
            }

            FlatIcon icon = GetPooledOrNewIcon( key );

            if( icon?.Visual != null ) {
                return icon;
            }

            // This icon is discarded, so it must not later go back to the pool under this key.
            _initialIconKey = null;

            // The key check stops a second default attempt. The default icon is returned even if
            // its Visual is null.
            if( ShowDefaultFileIcon && key != DefaultIconKey ) {
                return GetPooledOrNewIcon( DefaultIconKey );
            }

            return null;
        }

        private FlatIcon GetPooledOrNewIcon( string key ) {
            FlatIcon icon = null;

            // Popped icons that still have a visual or logical parent are dropped rather than
            // pushed back, so one visual is never shown in two places.
            if( s_iconFreeList.TryGetValue( key, out Stack<FlatIcon> free ) ) {
                while( free.Count > 0 ) {
                    FlatIcon pooled = free.Pop( );

                    if( VisualTreeHelper.GetParent( pooled ) == null && pooled.Parent == null ) {
                        icon = pooled;
                        break;
                    }

                    PerfProbe.Count( "ItemIcon.iconPool.misuse_skip" );
                }
            }

            // This is a pool miss. A null from FlatIcon.Get leaves _initialIconKey untouched.
            if( icon == null ) {
                icon = FlatIcon.Get( key );

                if( icon == null ) {
                    return null;
                }
            }
            else {
                PerfProbe.Count( "ItemIcon.iconPool.hit" );
            }

            // The key is recorded for both pooled and new icons, so either kind returns to the
            // pool when it is replaced.
            _initialIconKey = key;
            return icon;
        }

        private void ReturnInitialIcon( ) {
            // Clearing the key first makes a second call do nothing, so an icon is never pushed
            // twice.
            string key = _initialIconKey;
            _initialIconKey = null;

            // Custom and raster visuals have no key and never enter the pool.
            if( key == null || !( _iconVisual is FlatIcon icon ) ) {
                return;
            }

            // The selection repaint is undone so that the next user of this icon gets a normally
            // painted one.
            if( _painted ) {
                icon.ResetColor( );
                _painted = false;
            }

            // The tint was owned by whoever drew it - clear it so the pooled visual comes back neutral.
            icon.Color = null;

            if( !s_iconFreeList.TryGetValue( key, out Stack<FlatIcon> free ) ) {
                s_iconFreeList[key] = free = new Stack<FlatIcon>( );
            }

            // Past 48 icons per key, the icon is simply let go.
            if( free.Count < 48 ) {
                free.Push( icon );
            }
        }

        public bool HasCustomFolderIcon {
            get {
                return (bool)GetValue( HasCustomFolderIconProperty );
            }
        }

        private Brush LookupAutomaticBrush( ) {
            BrowserItemViewModel vm = File as BrowserItemViewModel;
            FileEntryBase accountFile = vm?.Model ?? File as FileEntryBase;

            if( accountFile == null ) {
                return null;
            }

            // Up links and top-level tree items get no automatic tint, so only an explicit Color
            // applies to them.
            if( accountFile.Type == StorageEntryType.UpLink || ( vm != null && vm.IsTopLevelTreeItem ) ) {
                return null;
            }

            // The custom folder color applies only while the custom icon is the main icon.
            if( HasCustomFolderIcon && CustomFolderIconColor != null ) {
                return CustomFolderIconColor;
            }

            if( accountFile.IsDirectory ) {
                return s_folderBrush;
            }

            // Files are tinted by their extension. For a file without an extension, a null key is
            // passed to IconColors unchanged.
            return IconColors.GetColor( GetExtensionKey( accountFile.Extension ) );
        }

        private string GetExtensionKey( string extension ) {
            string rawExtension = CommonHelper.GetExtension( extension );

            if( string.IsNullOrEmpty( rawExtension ) ) {
                return null;
            }

            // This drops the first character and upper-cases the rest. Unlike GetIconKey it
            // applies no alias, so colors follow the raw extension.
            return rawExtension.Substring( 1 ).ToUpper( );
        }

        private void SetAutomaticColorIfAvailable( Brush brush ) {
            FlatIcon icon = _iconVisual as FlatIcon;

            // Raster and custom visuals can't be tinted and are left unchanged.
            if( icon == null ) {
                return;
            }

            icon.Color = brush;
        }

        private void ApplyBadgeColor( ) {
            FlatIcon badge = _badgeVisual as FlatIcon;

            if( badge != null ) {
                // An unset BadgeColor falls back to the shared default badge brush.
                badge.Color = BadgeColor ?? s_badgeBrush;
            }
        }
    }
}
