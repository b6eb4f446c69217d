/*
 * Merges a plug-in assembly's compiled resource dictionary into the application's resources.
 * LoadAssemblyResources moves itself onto the UI thread, lists the assembly's compiled resource
 * names through GetBamlNames, then walks Candidates in order and adds a dictionary for the first
 * one the assembly holds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace NeatView.Misc
{
    /// <summary>Merges a plug-in assembly's resources into the application's resources.</summary>
    public static class ResourceLoader
    {
        /// <summary>
        /// The order is the priority: only the first candidate found is considered, even when the
        /// assembly holds more than one.
        /// </summary>
        private static readonly string[] Candidates = { "Themes/Generic.xaml", "Resources.xaml", "Themes/Resources.xaml" };

        /// <summary>
        /// Adds the assembly's resource dictionary (Themes/Generic.xaml, Resources.xaml or
        /// Themes/Resources.xaml, the first it holds) to Application.Current.Resources once.
        /// Returns whether one was added.
        /// </summary>
        public static bool LoadAssemblyResources(Assembly assembly)
        {
            var app = Application.Current;
            if (assembly == null || app == null)
                return false;
            // Called from another thread, the method runs itself again on the dispatcher thread
            // and waits there for the result.
            if (!app.Dispatcher.CheckAccess())
                return app.Dispatcher.Invoke(() => LoadAssemblyResources(assembly));

            var name = assembly.GetName().Name;
            var resourceNames = GetBamlNames(assembly);

            foreach (var candidate in Candidates)
            {
                // Compiled XAML is listed under lower-case .baml names, so "Themes/Generic.xaml"
                // is looked up as "themes/generic.baml" among the lower-cased names.
                var baml = candidate.Replace(".xaml", ".baml").ToLowerInvariant();
                if (!resourceNames.Contains(baml))
                    continue;

                var source = new Uri("/" + name + ";component/" + candidate, UriKind.Relative);
                // An equal Source means the dictionary is already merged, so a second call returns
                // false. Later candidates are not tried in that case.
                if (app.Resources.MergedDictionaries.Any(d => d.Source == source))
                    return false;

                app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = source });
                return true;
            }

            return false;
        }

        private static string[] GetBamlNames(Assembly assembly)
        {
            // No such stream means no compiled resources, so the empty list makes every candidate
            // miss.
            var resourcesName = assembly.GetName().Name + ".g.resources";
            using var stream = assembly.GetManifestResourceStream(resourcesName);
            if (stream == null)
                return Array.Empty<string>();
            using var reader = new System.Resources.ResourceReader(stream);
            return reader.Cast<System.Collections.DictionaryEntry>()
                .Select(e => ((string)e.Key).ToLowerInvariant())
                .ToArray();
        }
    }
}
