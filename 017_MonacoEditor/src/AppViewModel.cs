/*
 * Drives the web-based editor view: after the page finishes loading it pushes in the document and
 * the light or dark theme, relays edit notices from the page console, and follows skin and
 * language changes. The _loaded flag makes the document load once per page; refresh and language
 * reload clear it to force another load. OnClosing removes the handlers that OnLoaded attaches.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Apps;
using NeatView.Misc;
using DalmeLio.Core.Localization;

namespace MonacoEditor
{
    public class AppViewModel : WebAppViewModel
    {
        private readonly App _app;
        /// <summary>
        /// True once the current page has received the document; reset before any reload so the
        /// next frame-load end loads it again.
        /// </summary>
        private bool _loaded;
        private string _currentLanguage;

        public AppViewModel(WebApp app) : base(app)
        {
            _app = (App)app;
        }

        public override Type DialogControl => typeof(MonacoEditor);

        protected override Task OnLoaded()
        {
            SetWebBrowser((Control as MonacoEditor)?.EditorGrid);
            _currentLanguage = Loc.Current.CurrentLanguage;
            AppSkin.Current.SkinChanged += SkinChanged;
            Loc.Current.PropertyChanged += CurrentLang_PropertyChanged;
            return Task.CompletedTask;
        }

        protected override void OnConsoleMessage(string msg)
        {
            // The page reports edits by writing this exact marker to its console; any other
            // message is ignored.
            if (msg == "__editorDidModified")
            {
                GuiUtils.Invoke(() => RaiseFileModified(), true);
            }
        }

        void SkinChanged(object sender, EventArgs e)
        {
            ApplyEditorTheme();
        }

        protected override Task OnClosing(CancelEventArgs args)
        {
            AppSkin.Current.SkinChanged -= SkinChanged;
            Loc.Current.PropertyChanged -= CurrentLang_PropertyChanged;
            return base.OnClosing(args);
        }

        void CurrentLang_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentLanguage" && e.PropertyName != "Lang")
                return;

            string lang = Loc.Current.CurrentLanguage;
            if (lang == _currentLanguage)
                return;

            _currentLanguage = lang;
            // With unsaved edits the page is not reloaded, so pending edits stay; the new language
            // is still recorded.
            if (IsFileModified)
                return;

            _loaded = false;
            ReloadWebBrowser(null, true);
        }

        protected override void OnWebBrowserFrameLoadEnd(string url)
        {
            if (_loaded)
                return;

            // If loading throws, _loaded stays false and the next frame-load end tries again.
            try
            {
                _app.LoadDocument();
                ApplyEditorTheme();
                _loaded = true;
            }
            catch (Exception)
            {
            }
        }

        protected override async void OnRefresh()
        {
            // Declining the prompt leaves the page and its edits untouched.
            bool confirmed = await ConfirmDiscardUnsavedChanges();
            if (!confirmed)
                return;
            _loaded = false;
            base.OnRefresh();
        }

        private void ApplyEditorTheme()
        {
            _app.ChangeEditorTheme(AppSkin.Current.IsDark ? "vs-dark" : "vs");
        }
    }
}
