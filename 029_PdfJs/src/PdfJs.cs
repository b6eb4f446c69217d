/*
 * Shows PDF files in an embedded web viewer. The factory accepts files whose extension is ".pdf".
 * The app builds a local URL that points the viewer page at the open file and passes the current
 * skin and language as query parameters. The view model puts the browser into the Viewer control
 * and reloads that URL when the skin or language changes. OnLoaded attaches the skin and locale
 * handlers and OnClosing removes them, so the two must stay paired.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Models.License;
using NeatView.Controls;
using NeatView.Misc;

namespace PdfJs
{
    /// <summary>
    /// PDF.js ビューアアプリケーション。
    ///
    /// pdf.jsベースのPDFビューア。ダーク/ライトモードは現在のスキンに従う。
    ///
    /// Structure:
    /// - App: Application definition
    /// - AppViewModel: DataContext for the app
    /// - AppFactory: Factory for creating app instances
    /// </summary>
    public class App : LocalWebApp
    {
        public App()
        {
        }

        /// <summary>
        /// Gets the URL of the application's main page.
        /// Includes theme parameter based on current skin.
        /// </summary>
        public override string Url
        {
            get
            {
                // The viewer page comes from the app's index_files ("/app/*") and the PDF from the
                // app's open files ("/file/*"), both on the program's HTTP server.
                var uriString = (BaseUrl + "/file/" +
                    this.File.Name).UpperCaseUrlEncode();

                // A null current language falls back to "en". EscapeDataString keeps characters
                // such as '&' from splitting the query.
                var lang = Uri.EscapeDataString(Loc.Current.CurrentLanguage ?? "en");
                // The skin parameter is 2 for dark and 1 for light. For example, a dark skin with
                // language "ja" ends the URL with "&skin=2&lang=ja".
                return this.BaseUrl + "/app/index.html?src=" +
                       uriString + "&skin=" +
                       (AppSkin.Current.IsDark ? "2" : "1") + "&lang=" + lang;
            }
        }

        public override Task<bool> ShouldTransferFilesToWorkFolder(List<FileEntryBase> files)
        {
            // Always answers false, so the files are not transferred to the work folder.
            return Task.FromResult(false);
        }

        public override string DisplayName => "PDF.js";

        public override LicenseTier MinTier => LicenseTier.Free;

        public override bool IsDefault(FileEntryBase file)
        {
            // Returns true for every file, whatever its properties.
            return true;
        }

        protected override Type ViewModelType => typeof(AppViewModel);
    }

    /// <summary>
    /// Factory class to create instances of the application.
    /// </summary>
    public class AppFactory : AppFactoryBase
    {
        public AppFactory()
        {
        }

        public override bool IsForWin10OrLater => true;

        public override bool CanOpen(FileEntryBase file, OpenType openType)
        {
            // String == is ordinal, so ".PDF" does not match here.
            return file.Extension == ".pdf";
        }
    }

    /// <summary>
    /// ViewModel class for the application.
    /// </summary>
    public class AppViewModel : WebAppViewModel
    {
        private readonly App _app;
        /// <summary>
        /// Becomes true on the first frame load, and later loads return early. Nothing else in this
        /// code reads it.
        /// </summary>
        private bool _storedData;
        /// <summary>
        /// Holds the language the page was last loaded with, so that locale notifications which
        /// change nothing do not cause a reload.
        /// </summary>
        private string _lang;

        public AppViewModel(WebApp app)
            : base(app)
        {
            this._app = (App)app;
        }

        public override Type DialogControl => typeof(Viewer);

        protected override void OnSetWebBrowser()
        {
        }

        protected override Task OnLoaded()
        {
            // If Control is not a Viewer, null is passed instead of a grid.
            this.SetWebBrowser((this.Control as Viewer)?.RootGrid);
            _lang = Loc.Current.CurrentLanguage;
            AppSkin.Current.SkinChanged += OnSkinChanged;
            ((INotifyPropertyChanged)Loc.Current).PropertyChanged += OnLocalePropertyChanged;
            return Task.CompletedTask;
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            AppSkin.Current.SkinChanged -= OnSkinChanged;
            ((INotifyPropertyChanged)Loc.Current).PropertyChanged -= OnLocalePropertyChanged;
            return base.OnClosing(args);
        }

        private void OnSkinChanged(object sender, EventArgs e)
        {
            OnSkinChanged();
        }

        private void OnLocalePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // "Item[]" is accepted too, since indexer changes are reported under that name.
            // Switching from en to ja reloads once, and a later notice with ja still current is
            // ignored.
            if (e.PropertyName != nameof(Loc.Current.CurrentLanguage) && e.PropertyName != "Item[]")
                return;
            var lang = Loc.Current.CurrentLanguage;
            if (lang == _lang)
                return;
            _lang = lang;
            // Reading App.Url again rebuilds the query with the new lang value.
            base.ReloadWebBrowser(this.App.Url, false);
        }

        protected override void OnWebBrowserFrameLoadEnd(string url)
        {
            if (_storedData == true)
            {
                return;
            }

            _storedData = true;
        }

        private void OnSkinChanged()
        {
            // Url is re-read, so the new skin value lands in the query.
            base.ReloadWebBrowser(this.App.Url, false);
        }
    }
}

/// <summary>
/// UserControl for the application's view.
/// </summary>
namespace PdfJs
{
    public partial class Viewer : UserControl
    {
        public Viewer(AppViewModel viewModel)
        {
            this.DataContext = viewModel;
            // DataContext is set before InitializeComponent, so bindings resolve against the view
            // model from the start.
            this.InitializeComponent();
        }
    }
}
