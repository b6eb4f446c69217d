/*
 * Links the editor view, its embedded browser and the app. On load it attaches the browser to the
 * view's editor grid and follows skin changes. On the first finished frame load it loads the
 * document and applies a theme, and a proxy object lets page script report edits as file
 * modifications.
 */
using System;
using System.Threading.Tasks;
using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using NeatView.Misc;

namespace AceC9
{
    public class AppViewModel : WebAppViewModel
    {
        private readonly App _app;
        /// <summary>
        /// Makes the load-and-theme step run once, even if frames finish loading again later.
        /// </summary>
        private bool _initialized = false;

        public AppViewModel(WebApp app) : base(app)
        {
            _app = (App)app;
        }

        public override Type DialogControl => typeof(AceEditor);

        protected override void OnSetWebBrowser()
        {
            // Page script calls onDocumentChanged on this object to flag the file as modified.
            RegisterJsObject(Constants.JsObjectName, new ProxyClass(this));
        }

        protected override async Task OnLoaded()
        {
            SetWebBrowser((Control as AceEditor)?.EditorGrid);
            AppSkin.Current.SkinChanged += OnAppSkinChanged;

            await base.OnLoaded();
        }

        private void OnAppSkinChanged(object sender, EventArgs e)
        {
            OnAppSkinChanged();
        }


        protected override void OnWebBrowserFrameLoadEnd(string url)
        {
            if (_initialized)
                return;

            _app.LoadDocument();
            OnAppSkinChanged();
            _initialized = true;
        }

        private void OnAppSkinChanged()
        {
            // A dark skin maps to "dracula" and a light one to "chrome". This runs on first load
            // and on every skin change.
            _app.ChangeEditorTheme(AppSkin.Current.IsDark ? "dracula" : "chrome");
        }
    }

    public class ProxyClass
    {
        private readonly AppViewModel _vm;

        public ProxyClass(AppViewModel vm)
        {
            _vm = vm;
        }

        public void onDocumentChanged()
        {
            _vm.RaiseFileModified();
        }
    }
}
