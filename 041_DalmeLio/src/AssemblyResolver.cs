/*
 * Resolves assembly load requests by name. It first reuses an assembly already loaded in the
 * current domain, then probes folders under a base directory. Initialize must run first: it sets
 * baseDirectory and fills the two static maps that ResolveAssembly reads. One map links simple
 * names to known assembly files, and the other links names to support subfolders. A request that
 * matches nothing yields null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static class AssemblyResolver
{
    /// <summary>
    /// Keyed by subfolder name, compared case-sensitively; a later folder with the same name
    /// overwrites an earlier one.
    /// </summary>
    static readonly Dictionary<string, string> assemblyPaths = new Dictionary<string, string>();
    static readonly Dictionary<string, string> supportDirectories = new Dictionary<string, string>();
    static string baseDirectory;

    public static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
        AssemblyName requested = new AssemblyName(args.Name);
        string simpleName = requested.Name;
        // Prevent conflicts
        Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Name == simpleName);
        if (loaded != null)
            return loaded;

        string resourcePath;

        // Names with a looked-up prefix are probed in a subfolder of the application base chosen
        // by process bitness; simpleName keeps this rewritten value for every later check.
        if (args.Name.StartsWith(StringTable.Lookup(807476774)))
        {
            simpleName = args.Name.Split(new[] { ',' }, 2)[0] + StringTable.Lookup(807476789);
            resourcePath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Environment.Is64BitProcess ? StringTable.Lookup(807476746) : StringTable.Lookup(807476736), simpleName);

            if (File.Exists(resourcePath))
                return Assembly.LoadFrom(resourcePath);
        }

        // Requests ending in either looked-up suffix stop here, before any known or support path
        // is tried.
        if (simpleName.EndsWith(StringTable.Lookup(807476756)) || simpleName.EndsWith(StringTable.Lookup(807476836)))
            return null;

        string knownPath;
        if (assemblyPaths.TryGetValue(simpleName, out knownPath))
            return Assembly.LoadFrom(knownPath);

        string versionedName = string.Format(StringTable.Lookup(807476856), requested.Name, requested.Version);
        string candidate = Path.Combine(baseDirectory, StringTable.Lookup(807476806), versionedName, requested.Name + StringTable.Lookup(807476789));
        string supportDirectory;
        // The versioned path is kept unless the request has no version and a support folder is
        // registered for the name.
        if (requested.Version == null && supportDirectories.TryGetValue(simpleName, out supportDirectory))
            candidate = Path.Combine(supportDirectory, requested.Name + StringTable.Lookup(807476789));

        if (File.Exists(candidate))
            return Assembly.LoadFrom(candidate);

        return null;
    }

    public static void Initialize(string directory)
    {
        if (directory == null)
            directory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase ?? String.Empty;
        
        baseDirectory = directory;
        RegisterAssemblies(Path.Combine(baseDirectory, StringTable.Lookup(807476817)));
        RegisterAssemblies(Path.Combine(baseDirectory, StringTable.Lookup(807476896)));
        // A missing support folder is skipped, as RegisterAssemblies does.
        string supportRoot = Path.Combine(baseDirectory, StringTable.Lookup(807476806));
        if (!Directory.Exists(supportRoot))
            return;

        foreach (string subDirectory in Directory.EnumerateDirectories(supportRoot))
        {
            string folderName = Path.GetFileName(subDirectory);
            // Example: folder "Lib_2" maps to "Lib", while "_x" keeps its whole name because its
            // underscore is at index 0.
            string name = folderName.IndexOf('_') > 0 ? folderName.Substring(0, folderName.IndexOf('_')) : folderName;
            supportDirectories[name] = subDirectory;
        }
    }

    static void RegisterAssemblies(string directory)
    {
        if (!Directory.Exists(directory))
            return;

        foreach (string subDirectory in Directory.EnumerateDirectories(directory))
        {
            DirectoryInfo info = new DirectoryInfo(subDirectory);
            // A subfolder is registered only if it holds a file named after itself plus the
            // looked-up suffix.
            string assemblyPath = Path.Combine(subDirectory, info.Name + StringTable.Lookup(807476789));
            if (File.Exists(assemblyPath))
                assemblyPaths[info.Name] = assemblyPath;
        }
    }
}
