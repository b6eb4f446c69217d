using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NeatView.Misc;


namespace DalmeLio.Browser.Controls;

/// <summary>
/// Presenter that forces templates to be worked out again for items that loaded with content but no
/// template.
/// </summary>
public class CustomContentPresenter : ContentPresenter
{
  public CustomContentPresenter()
  {
    Loaded += OnLoaded;
  }

  /// <summary>
  /// When ContentPresenter is loaded, we check if it has any content and a style.
  /// If not, we need to reapply the template selector
  /// </summary>
  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    PerfProbe.Count("cp-load");

    if (Content != null && ContentTemplate == null && ContentTemplateSelector == null)
    {
      PerfProbe.Count("probe-style");
      // Assumes the visual parent is a ListViewItem. Any other parent makes this cast throw.
      var presenter = (ListViewItem)VisualTreeHelper.GetParent(this);

      // remove existing style
      var style = presenter.Style;
      // Setting Style to null and back makes WPF apply the style again. Assigning the same
      // instance directly would be a no-op.
      presenter.Style = null;

      // reapply style to trigger recalculation
      presenter.Style = style;
    }
  }
}
