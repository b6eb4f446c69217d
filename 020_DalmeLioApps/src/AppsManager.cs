/*
 * Keeps the app-wide set of app factories and answers which apps can create documents, which can
 * open a given file, and which one matches a saved app choice. ReadApps fills the set from plug-in
 * assemblies in the Apps folder beside the entry assembly. The lookup methods walk whatever
 * factories are queued at that moment and have them build new AppBase instances on each call. A
 * concurrent queue is used because loading and lookups can overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Models.Misc;
using Serilog;
using Serilog.Events;
using Application = System.Windows.Application;

namespace DalmeLio.Apps
{
    public sealed class AppsManager
    {
        /// <summary>
        /// Created lazily by Instance on first access.
        /// </summary>
        private static AppsManager _instance;
        private readonly System.Collections.Concurrent.ConcurrentQueue<AppFactoryBase> _factories;


        private AppsManager()
        {
            _factories = new System.Collections.Concurrent.ConcurrentQueue<AppFactoryBase>();
        }

        public static AppsManager Instance => _instance ?? (_instance = new AppsManager());

        public void Initialize()
        {
            // Loading runs on a worker thread, so the factory queue may still be empty or filling
            // while the lookup methods below enumerate a snapshot of it.
            Task.Run(ReadApps);
        }

        /// <summary>
        /// Builds one instance per factory and keeps only those flagged IsDocumentCreationApp; a
        /// factory whose CreateInstance throws is skipped, so one failing plug-in does not hide the
        /// rest.
        /// </summary>
        public List<AppBase> GetDocumentCreationApps()
        {
            var appsToOpenFile = new List<AppBase>();

            foreach (var factory in _factories)
            {
                try
                {
                    var app = factory.CreateInstance();

                    if (app != null && app.IsDocumentCreationApp)
                        appsToOpenFile.Add(app);
                }
                catch (Exception)
                {

                }
            }

            return appsToOpenFile;
        }

        /// <summary>
        /// Factories implementing IMultipleInstancesApp may return several apps for one file, or
        /// null for none; the others give one app or null depending on CanOpen. Results follow
        /// queue order, which is load order.
        /// </summary>
        public List<AppBase> GetAppsToOpenFile(FileEntryBase file, OpenType openType)
        {
            var appsToOpenFile = new List<AppBase>();

            foreach (var factory in _factories)
            {
                if (factory is IMultipleInstancesApp multipleInstancesAppFactory)
                {
                    var appList = multipleInstancesAppFactory.CreateInstancesIfCanOpen(file, openType);
                    if (appList != null)
                        appsToOpenFile.AddRange(appList);
                }
                else
                {
                    var app = factory.CreateInstanceIfCanOpen(file, openType);
                    if (app != null)
                        appsToOpenFile.Add(app);
                }
            }

            return appsToOpenFile;
        }

        /// <summary>
        /// Finds the factory whose app type's full name equals appInfo.Type and returns null if
        /// there is none; a non-empty AdditionalParams string is passed as the app constructor's
        /// only argument, so that type needs a matching constructor.
        /// </summary>
        public AppBase GetApp(FileOpenAppInfo appInfo)
        {
            if(appInfo == null)
                return null;

            var targetFactory = _factories.FirstOrDefault(a => a.AppType.FullName == appInfo.Type);
            if (targetFactory == null)
                return null;

            if (!string.IsNullOrEmpty(appInfo.AdditionalParams))
                return targetFactory.CreateInstance(appInfo.AdditionalParams);
            
            return targetFactory.CreateInstance();
        }

        /// <summary>
        /// Choice order: a built-in app that can open the item wins outright; then the app the user
        /// associated with the item's extension in settings, matched by Name; then the first
        /// candidate not named as the Notepad app; null if nothing can open the item.
        /// </summary>
        public AppBase GetAssociatedApp(FileEntryBase item)
        {
            var appsToOpenFile = GetAppsToOpenFile(item, OpenType.ViewOrEdit);

            var builtInApp = appsToOpenFile.FirstOrDefault(a => a.IsBuiltInApp);
            if (builtInApp != null)
                return builtInApp;

            var appsSettings = SettingsProvider.Instance.GetSettings<Settings.SettingsApps>();
            var associatedApp = appsSettings.GetAssociatedApp(item.Extension);

            AppBase resultApp = null;

            if (associatedApp != null)
                resultApp = appsToOpenFile.SingleOrDefault(a => a.Name == associatedApp);

            if (resultApp == null)
                resultApp = appsToOpenFile.FirstOrDefault(a => a.Name != App.NotepadWinAppName);

            return resultApp;
        }

        /// <summary>
        /// Each plug-in lives in Apps/&lt;Name&gt;/&lt;Name&gt;.dll, for example
        /// Apps/Viewer/Viewer.dll, and subfolders without that file are skipped. A missing Apps
        /// folder throws on the worker thread, so nothing is loaded.
        /// </summary>
        private void ReadApps()
        {
            var currentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            var appsDirectory = Path.Combine(currentDirectory, "Apps");
            if (!Directory.Exists(appsDirectory))
                throw new DirectoryNotFoundException("Apps folder not found.");

            var subDirectories = new DirectoryInfo(appsDirectory).EnumerateDirectories();

            var isWindows10OrLater = OsVersionInfo.IsWindow10OrLater();

            foreach (var subDirectory in subDirectories)
            {
                var path = Path.Combine(subDirectory.FullName, subDirectory.Name + ".dll");

                if (!File.Exists(path))
                    continue;

                var assembly = Assembly.LoadFrom(path);

                // The assembly must export exactly one AppFactoryBase subclass; that factory's
                // constructor in turn looks up the assembly's concrete AppBase type.
                var factoryTypes = assembly.GetExportedTypes().SingleOrDefault(t => t.IsSubclassOf(typeof(AppFactoryBase)));
                var factory = (AppFactoryBase)Activator.CreateInstance(factoryTypes).BuildUp();

                // Check if the factory is suitable for the operating system
                if (factory.IsForWin10OrLater && !isWindows10OrLater)
                    continue;

                // Add the factory to the queue
                _factories.Enqueue(factory);

                // Load the assembly into the browser
                ExtensionsManager.LoadAssembly(assembly);

                // Log to GUI
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    // The log call is marshalled onto the UI dispatcher and is skipped when there
                    // is no current Application.
                    Log.ForContext("app", assembly.GetName().Name).Information("Added app factory");
                });
            }
        }
    }
}
