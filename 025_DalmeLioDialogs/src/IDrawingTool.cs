using System.Windows;
using System.Windows.Input;

/// <summary>
/// A drawing tool the screenshot annotator drives through one drag: begin, update, finish.
/// </summary>
interface IDrawingTool
{
	/// <summary>Mouse cursor shown over the canvas while the tool is active.</summary>
	Cursor Cursor { get; }

	void BeginDrag(Point point);

	void UpdateDrag(Point point);

	/// <summary>Ends the drag and returns the finished shape, or null when it was discarded.</summary>
	UIElement? Finish(Point point);
}
