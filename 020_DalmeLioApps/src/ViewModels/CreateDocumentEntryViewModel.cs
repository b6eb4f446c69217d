/*
 * Wraps one document-creation app for display in the create-document list, exposing a trimmed
 * name, its image, an upper-cased file extension and a localized type label that the list groups
 * by.
 */
using System.IO;
using DalmeLio.Core.Misc;
using GalaSoft.MvvmLight;

namespace DalmeLio.Apps.ViewModels;

public class CreateDocumentEntryViewModel : ViewModelBase
{
    private string _appType;
    private readonly AppBase _app;

    public CreateDocumentEntryViewModel(AppBase app)
    {
        _app = app;
    }

    public string DisplayName => GetDisplayName();

    private string GetDisplayName()
    {
        // Strips the product prefix, trying the dash form first so that "DalmeLio - Docs" becomes
        // "Docs" rather than "- Docs".
        return App.DisplayName?.Replace("DalmeLio - ", string.Empty).Replace("DalmeLio ", string.Empty);
    }

    public System.Windows.Media.ImageSource? Image => App.GetImage();

    /// <summary>
    /// For example, "Untitled.docx" gives "DOCX", and a name with no extension gives an empty
    /// string.
    /// </summary>
    public string? FileType =>
        string.IsNullOrEmpty(App.DefaultFilename)
            ? null
            : Path.GetExtension(App.DefaultFilename)?.TrimStart('.').ToUpperInvariant();

    public bool HasImage => Image is not null;

    public string AppType => _appType ?? (_appType = GetTypeName());

    public AppBase App => _app;

    private string GetTypeName()
    {
        // Apps with a base class named "PresentationApp" go under the Presentation label; every
        // other app gets the standard label.
        if (CommonHelper.HasBaseClass(App.GetType(), "PresentationApp"))
            return Core.Localization.Loc.Get("Presentation");

        return Core.Localization.Loc.Get("StandardNoun");
    }
}
