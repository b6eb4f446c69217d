using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

/// <summary>
/// Text annotation tool. A click creates a text input box.
/// Losing focus or clicking elsewhere commits the text to canvas.
/// </summary>
sealed class TextTool(ToolContext context) : DragToolBase(context)
{
	//For visual padding and grab zone
	private static readonly Thickness TextPadding = new Thickness(3, 1, 3, 1);

	private TextBox? _active;

	public override Cursor Cursor => Cursors.IBeam;

	public bool HasEditor()
	{
		return _active != null;
	}

	public bool IsEditorFocused()
	{
		return _active != null && _active.IsMouseOver;
	}

	public override void BeginDrag(Point point)
	{
		// Captured so the deferred focus call below can compare against whatever box is current
		// when it runs.
		var that = this;

		base.BeginDrag(point);
		// A click while a box is open only commits that box; it never also opens a new one at the
		// click point.
		if (_active != null)
		{
			CommitText();
			return;
		}
		double size = SizeFor(Context.GetSizeProvider().Invoke());
		var brush = BrushFor(Context.GetColorProvider().Invoke());

		_active = new TextBox
		{
			Style = new Style(typeof(TextBox)),
			Background = Brushes.Transparent,
			BorderBrush = new SolidColorBrush(Color.FromArgb(160, 128, 128, 128)),
			BorderThickness = new Thickness(1),
			Padding = new Thickness(0),
			AcceptsReturn = true,
			TextWrapping = TextWrapping.NoWrap,
			MinWidth = size,
			FontFamily = new FontFamily("Segoe UI, Google Sans, Roboto, sans-serif"),
			FontWeight = FontWeights.SemiBold,
			FontSize = size,
			Foreground = brush,
			CaretBrush = brush,
			Effect = MakeShadowEffect()
		};
		
		// Offsets by the padding and about two thirds of the font size so the typed baseline sits
		// near the click point and the committed TextBlock, which reuses this position, does not
		// jump.
		Canvas.SetLeft(_active, point.X - TextPadding.Left);
		Canvas.SetTop(_active, point.Y - TextPadding.Top -  size * 0.67);

		// Losing focus commits; CommitText clears _active first, so a second LostFocus from the
		// removal does nothing.
		_active.LostFocus += (s, e) => CommitText();

		Context.Canvas().Children.Add(_active);

		// Put keyboard focus into the new box once input processing has caught up.
		var ab = _active;
		_active.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
		{
			// If the box was committed or replaced before the dispatcher ran, focusing it would
			// pull focus into a detached or stale box.
			if (object.ReferenceEquals(that._active, ab))
				ab.Focus();
		}));
	}

	public override void UpdateDrag(Point point)
	{
		// Text input doesn't respond to drag
		// User just clicks and types
	}

	public override UIElement? Finish(Point point)
	{
		// Text elements are committed when:
		// - user clicks elsewhere,
		// - the text box loses focus,
		// - explicit call to CommitText()
		return null;
	}

	public void CommitText()
	{
		var tb = ExtractTextBox();
		if (tb == null)
			return;

		// Trailing spaces and newlines are dropped; text that is empty after trimming leaves
		// nothing on the canvas.
		string raw = tb.Text.TrimEnd();
		if (raw.Length > 0)
		{
			var textElement = new TextBlock
			{
				Text = raw,
				Padding = TextPadding,
				FontFamily = tb.FontFamily,
				FontWeight = tb.FontWeight,
				FontSize = tb.FontSize,
				Foreground = tb.Foreground,
				Effect = MakeShadowEffect()
			};
			// The TextBlock gets the same padding the box was offset by, so the text stays where
			// it was typed.
			Canvas.SetLeft(textElement, Canvas.GetLeft(tb));
			Canvas.SetTop(textElement, Canvas.GetTop(tb));
			Context.Canvas().Children.Add(textElement);

			Context.GetElementCallback()?.Invoke(textElement);
		}
	}

	public void Discard()
	{
		// Discard without committing.
		ExtractTextBox();
	}

	public void RefreshStyle()
	{
		if (_active == null)
			return;

		var brush = BrushFor(Context.GetColorProvider().Invoke());
		_active.Foreground = brush;
		_active.CaretBrush = brush;
		// Restyles the open box in place when the colour or size changes while typing.
		_active.FontSize = SizeFor(Context.GetSizeProvider().Invoke());
	}

	/// <summary>
	/// Detaches the in-flight TextBox from the canvas and clears the
	/// _active reference. Returns the detached TextBox, or null if no input is
	/// active. Callers then decide what to do with the returned element —
	/// commit its text as an annotation, or just drop it.
	/// </summary>
	private TextBox? ExtractTextBox()
	{
		// Clear before removing, so a re-entrant commit finds nothing to do.
		TextBox? tb = _active;
		if (tb == null)
			return null;

		_active = null;
		// Read before removal, since a detached box no longer holds keyboard focus.
		bool hadFocus = tb.IsKeyboardFocusWithin;
		Context.Canvas().Children.Remove(tb);

		// If the box had keyboard focus, let the host take it back.
		if (hadFocus)
		{
			Context.GetCancelCallback()?.Invoke();
		}
		return tb;
	}

	/// <summary>Maps the stroke size onto a font size in device-independent
	/// pixels: 10 + size × 3, rounded.</summary>
	private static double SizeFor(double size) => Math.Round(10 + size * 3);

	private static SolidColorBrush BrushFor(Color color)
	{
		// Frozen brushes are thread-safe and let WPF avoid per-instance change tracking.
		SolidColorBrush brush = new SolidColorBrush(color);
		brush.Freeze();
		return brush;
	}

	private static Effect MakeShadowEffect() => new DropShadowEffect
	{
		Color = Colors.Black,
		ShadowDepth = 0,
		BlurRadius = 4.0,
		Opacity = 0.6,
	};
}
