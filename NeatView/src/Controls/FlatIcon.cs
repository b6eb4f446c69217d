using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace NeatView.Controls
{
    /// <summary>
    /// A single-colour vector icon drawn from a resource: a <see cref="Geometry"/> (or a path
    /// string), a <see cref="Drawing"/> or an <see cref="ImageSource"/> registered under a key in
    /// the application's (or an element's) resources. Without an explicit <see cref="Color"/> the
    /// icon is painted with the inherited text foreground.
    /// </summary>
    public class FlatIcon : FrameworkElement
    {
        private const double DefaultSize = 16;

        /// <summary>Key of the terminal icon.</summary>
        public const string terminal = "terminal";

        /// <summary>Key of the check mark icon.</summary>
        public const string check = "check";

        /// <summary>Key of the application's default (red) icon.</summary>
        public const string DEFAULT_RED = "DEFAULT_RED";

        /// <summary>Keys of the glyph icons, named after the glyph.</summary>
        public static class Glyphs
        {
            public const string Search = nameof(Search);
        }

        private Brush _forcedBrush;

        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register(nameof(Key), typeof(string), typeof(FlatIcon), new PropertyMetadata(null, OnKeyChanged));

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(Geometry), typeof(FlatIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty DrawingProperty =
            DependencyProperty.Register(nameof(Drawing), typeof(Drawing), typeof(FlatIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(FlatIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(nameof(Color), typeof(Brush), typeof(FlatIcon),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>The foreground inherited from the surrounding text (e.g. a menu item or button).</summary>
        public static readonly DependencyProperty ForegroundProperty =
            TextElement.ForegroundProperty.AddOwner(typeof(FlatIcon),
                new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));

        public FlatIcon()
        {
            Loaded += (s, e) => ResolveKey();
        }

        /// <summary>The resource key of the icon; set from XAML, the icon is looked up by it.</summary>
        public string Key
        {
            get => (string)GetValue(KeyProperty);
            set => SetValue(KeyProperty, value);
        }

        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public Drawing Drawing
        {
            get => (Drawing)GetValue(DrawingProperty);
            set => SetValue(DrawingProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>Fill of the icon; null paints with <see cref="Foreground"/>.</summary>
        public Brush Color
        {
            get => (Brush)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        /// <summary>What the icon draws (its geometry, drawing or image); null when it has none.</summary>
        public object Visual => (object)Data ?? (object)Drawing ?? ImageSource;

        /// <summary>Paints the icon with the brush until <see cref="ResetColor"/> (e.g. white on a selected item).</summary>
        public void ForceRepaint(Brush brush)
        {
            _forcedBrush = brush;
            InvalidateVisual();
        }

        /// <summary>Back to <see cref="Color"/> (or the foreground) after <see cref="ForceRepaint"/>.</summary>
        public void ResetColor()
        {
            _forcedBrush = null;
            InvalidateVisual();
        }

        /// <summary>
        /// Creates an icon from the resource registered under <paramref name="key"/>, looked up
        /// from <paramref name="resourceOwner"/> (when given) and then the application. Returns
        /// null when no usable resource exists for the key.
        /// </summary>
        public static FlatIcon Get(string key, FrameworkElement resourceOwner = null)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            object resource = resourceOwner?.TryFindResource(key);
            if (resource == null)
            {
                var app = Application.Current;
                if (app == null)
                    return null;
                resource = app.Dispatcher.CheckAccess()
                    ? app.TryFindResource(key)
                    : app.Dispatcher.Invoke(() => app.TryFindResource(key));
            }

            var icon = FromResource(resource);
            if (icon != null)
                icon.Key = key;
            return icon;
        }

        private static FlatIcon FromResource(object resource)
        {
            switch (resource)
            {
                case FlatIcon other:
                    return other.Clone();
                case Geometry geometry:
                    return new FlatIcon { Data = geometry };
                case string pathData:
                    try
                    {
                        return new FlatIcon { Data = Geometry.Parse(pathData) };
                    }
                    catch (FormatException)
                    {
                        return null;
                    }
                case Drawing drawing:
                    return new FlatIcon { Drawing = drawing };
                case ImageSource image:
                    return new FlatIcon { ImageSource = image };
                default:
                    return null;
            }
        }

        private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FlatIcon)d).ResolveKey();
        }

        // An icon declared in XAML by its key draws the resource found from its place in the tree.
        private void ResolveKey()
        {
            if (Visual != null || string.IsNullOrEmpty(Key))
                return;
            var found = FromResource(TryFindResource(Key) ?? Application.Current?.TryFindResource(Key));
            if (found == null)
                return;
            Data = found.Data;
            Drawing = found.Drawing;
            ImageSource = found.ImageSource;
        }

        /// <summary>A copy of this icon with the given size.</summary>
        public FlatIcon Resize(double width, double height)
        {
            var copy = Clone();
            copy.Width = width;
            copy.Height = height;
            return copy;
        }

        private FlatIcon Clone()
        {
            var copy = new FlatIcon
            {
                Data = Data,
                Drawing = Drawing,
                ImageSource = ImageSource,
                Color = Color,
                Key = Key,
            };
            if (!double.IsNaN(Width))
                copy.Width = Width;
            if (!double.IsNaN(Height))
                copy.Height = Height;
            return copy;
        }

        private Rect GetContentBounds()
        {
            if (Data != null)
                return Data.Bounds;
            if (Drawing != null)
                return Drawing.Bounds;
            if (ImageSource != null)
                return new Rect(0, 0, ImageSource.Width, ImageSource.Height);
            return Rect.Empty;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double w = double.IsNaN(Width) ? DefaultSize : Width;
            double h = double.IsNaN(Height) ? DefaultSize : Height;
            return new Size(Math.Min(w, availableSize.Width), Math.Min(h, availableSize.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            var bounds = GetContentBounds();
            var size = RenderSize;
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0 || size.Width <= 0 || size.Height <= 0)
                return;

            // Uniform scale, centred in the render area.
            double scale = Math.Min(size.Width / bounds.Width, size.Height / bounds.Height);
            double offsetX = (size.Width - bounds.Width * scale) / 2 - bounds.X * scale;
            double offsetY = (size.Height - bounds.Height * scale) / 2 - bounds.Y * scale;

            if (ImageSource != null && Data == null && Drawing == null)
            {
                dc.DrawImage(ImageSource, new Rect(offsetX + bounds.X * scale, offsetY + bounds.Y * scale, bounds.Width * scale, bounds.Height * scale));
                return;
            }

            dc.PushTransform(new MatrixTransform(scale, 0, 0, scale, offsetX, offsetY));
            if (Data != null)
            {
                dc.DrawGeometry(_forcedBrush ?? Color ?? Foreground, null, Data);
            }
            else
            {
                dc.DrawDrawing(Drawing);
            }
            dc.Pop();
        }
    }
}
