/*
 * Picks the item template for the icons and preview views from the current ViewMode and the item's
 * kind: root folder, directory or file.
 */
using System.Windows;
using System.Windows.Controls;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using NeatView.Misc;

namespace DalmeLio.Browser.Controls;

public class BrowserItemTemplateSelector : DataTemplateSelector
{
  public DataTemplate? IconsDirectoryTemplate { get; set; }
  public DataTemplate? IconsRootTemplate { get; set; }
  public DataTemplate? IconsFileTemplate { get; set; }
  public DataTemplate? PreviewDirectoryTemplate { get; set; }
  public DataTemplate? PreviewRootTemplate { get; set; }
  public DataTemplate? PreviewFileTemplate { get; set; }
  public KnownView ViewMode { get; set; }

  /// <summary>
  /// Any item that is not a BrowserItemViewModel gets null. Root folders are checked before
  /// IsDirectory, so a root gets the root template even if it also counts as a directory.
  /// </summary>
  public override DataTemplate? SelectTemplate(object item, DependencyObject container)
  {
    PerfProbe.Count("item-template");

    if (item is not BrowserItemViewModel resource)
    {
      return null;
    }

    switch (ViewMode)
    {
      case KnownView.Icons:
        {
          if (resource.Type == Core.Models.StorageEntryType.RootFolder)
          {
            return IconsRootTemplate;
          }

          return resource.IsDirectory ? IconsDirectoryTemplate : IconsFileTemplate;
        }

      case KnownView.Preview:
        {
          if (resource.Type == Core.Models.StorageEntryType.RootFolder)
          {
            return PreviewRootTemplate;
          }

          return resource.IsDirectory ? PreviewDirectoryTemplate : PreviewFileTemplate;
        }

      // Other views, such as details, get no template from this selector and return null.
      default:
        return null;
    }
  }
}
