using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using CefSharp.Wpf;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Core.Misc;
using Newtonsoft.Json;

namespace DalmeLio.Apps
{
    /// <summary>
    /// An app whose editor is a web page shown in a Chromium browser. Opening shows the app's
    /// WebAppViewModel (ViewModelType) in a full-window dialog on the app's Dialog; the view model
    /// hands its browser back through WebBrowser.
    /// </summary>
    public abstract class WebApp : AppBase
    {
        /// <summary>
        /// The page the browser loads.
        /// </summary>
        public abstract string Url { get; }

        public ChromiumWebBrowser WebBrowser { get; set; }

        /// <summary>
        /// The view model shown for the app; it needs a constructor taking the app.
        /// </summary>
        protected virtual Type ViewModelType => typeof(WebAppViewModel);

        protected override Task OnOpen()
        {
            var viewModel = (WebAppViewModel)Activator.CreateInstance(ViewModelType,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
            viewModel.BuildUp();

            // Not awaited: the dialog stays open while the user edits, and the open step that
            // called this is done once it is shown.
            Application.Current.Dispatcher.InvokeAsync(() => Dialog.ShowDialog(viewModel, true));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Calls a function of the page with the arguments given as JSON values, e.g.
        /// CallJsFunction("loadDocument", url) runs loadDocument("http://...").
        /// </summary>
        protected void CallJsFunction(string functionName, params object[] args)
        {
            var arguments = string.Join(", ", (args ?? new object[0]).Select(a => JsonConvert.SerializeObject(a)));
            WebBrowser?.ExecuteScriptAsync(functionName + "(" + arguments + ");");
        }
    }
}
