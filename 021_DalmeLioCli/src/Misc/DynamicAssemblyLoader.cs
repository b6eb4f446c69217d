/*
 * Resolves assemblies through a handler shaped for AppDomain.AssemblyResolve.
 * SetAssemblyDirectories builds the search list: the install folder first, then every subfolder of
 * whichever of Services, Apps and Modules exist. OnLoadAssembly matches the requested simple name,
 * first among assemblies already loaded, then as <name>.dll in those folders in list order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// Finds assemblies the runtime doesn't: in the install folder and in each plug-in folder
    /// under Services/, Apps/ and Modules/.
    /// </summary>
    public static class DynamicAssemblyLoader
    {
        private static readonly List<string> Directories = new List<string>();

        public static void SetAssemblyDirectories(string baseDir)
        {
            lock (Directories)
            {
                // Clearing first makes a second call replace the list rather than add to it.
                Directories.Clear();
                Directories.Add(baseDir);
                foreach (var folder in new[] { "Services", "Apps", "Modules" })
                {
                    var path = Path.Combine(baseDir, folder);
                    if (Directory.Exists(path))
                        Directories.AddRange(Directory.GetDirectories(path));
                }
            }
        }

        public static Assembly OnLoadAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            // Only the simple name is compared, so an already loaded assembly of that name is
            // reused whatever its version.
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
                return loaded;

            string[] directories;
            lock (Directories) directories = Directories.ToArray();
            foreach (var directory in directories)
            {
                var file = Path.Combine(directory, name + ".dll");
                // The first folder holding the file wins, so the install folder comes before the
                // plug-in folders; returning null leaves the assembly unresolved.
                if (File.Exists(file))
                    return Assembly.LoadFrom(file);
            }
            return null;
        }
    }
}
