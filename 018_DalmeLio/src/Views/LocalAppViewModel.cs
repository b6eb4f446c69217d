/*
 * Wraps a LocalAppEntry for binding: path, arguments and notifications read straight from the
 * model, while the file name and shell icon are derived again on every get. Setters write through
 * to the model and raise change notifications, and the RaisePropertyChanged override saves the
 * shared settings object before notifying, so each accepted edit is stored before bindings react.
 * Errors while deriving the file name or icon become an empty string or null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using DalmeLio.Core.Misc;
using GalaSoft.MvvmLight;
using DalmeLio.Core.Models.Settings;

namespace Views;

public sealed class LocalAppViewModel : ViewModelBase
{
    #region private fields

    private readonly SettingsLocalApps localAppSettings;
    private readonly LocalAppEntry model;

    #endregion

    #region constructor

    public LocalAppViewModel(SettingsLocalApps localAppSettings, LocalAppEntry model)
    {
        this.localAppSettings = localAppSettings;
        this.model = model;
    }

    #endregion

    #region public LocalAppEntry Model

    public LocalAppEntry Model => model;

    #endregion
    #region public string Path

    public string Path => Model.Path;

    #endregion
    #region file name

    /// <summary>
    /// Returns the filename, or an empty string when not available
    /// </summary>
    public string FileName => GetFileName();

    /// <inheritdoc cref="FileName"/>
    private string GetFileName()
    {
        try
        {
            return System.IO.Path.GetFileName(Path);
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    #endregion
    #region public string AdditionalArguments

    public string AdditionalArguments
    {
        get => Model.AdditionalArguments;
        set
        {
            if (value == Model.AdditionalArguments)
                return;

            Model.AdditionalArguments = value;
            // Null tells bindings that every property changed, so all of them refresh; the
            // override below saves first.
            RaisePropertyChanged(null);
        }
    }

    #endregion
    #region public ImageSource Image

    public ImageSource Image => GetImage(Path);

    #endregion
    #region public List<string> Notifications

    public List<string> Notifications
    {
        get => Model.Notifications;
        set
        {
            // List<string> does not override Equals, so this compares references: a new list with
            // the same items still counts as a change and triggers a save.
            if (Equals(value, Model.Notifications))
                return;

            Model.Notifications = value;
            RaisePropertyChanged(StringTable.Lookup(-1905636010));
        }
    }

    #endregion
    #region private static ImageSource GetImage

    private static ImageSource GetImage(string path)
    {
        try
        {
            // A missing file or bad path throws here and is caught below, giving null.
            Icon icon = Icon.ExtractAssociatedIcon(path);

            if (icon == null)
                return null;

            // Copies the icon handle into a WPF bitmap covering the icon's full width and height.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new Int32Rect(0, 0, icon.Width, icon.Height),
                                                       BitmapSizeOptions.FromEmptyOptions());
        }
        catch (Exception)
        {
            return null;
        }
    }

    #endregion

    public override void RaisePropertyChanged(string propertyName = null)
    {
        // Save runs before the base notification, so listeners see state that is already stored.
        localAppSettings.Save();

        base.RaisePropertyChanged(propertyName);
    }
}
