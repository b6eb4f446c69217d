/*
 * Keeps a process-wide list of extensions, filled by LoadAssembly with one instance per assembly
 * that exports a BrowserBaseExtension subtype.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DalmeLio.Core.Misc;

namespace DalmeLio.Browser.Misc;

public static class ExtensionsManager
{
    static ExtensionsManager()
    {
        Extensions = new List<BrowserBaseExtension>();
    }

    public static List<BrowserBaseExtension> Extensions { get; }

    public static void LoadAssembly(Assembly assembly)
    {
        // SingleOrDefault throws when more than one exported type qualifies, and returns null when
        // none does.
        var type = assembly.GetLoadableExportedTypes().SingleOrDefault(t => typeof(BrowserBaseExtension).IsAssignableFrom(t));
        if (type == null)
        {
            return;
        }

        var extension = (BrowserBaseExtension) Activator.CreateInstance(type).BuildUp(false);
        Extensions.Add(extension);
    }
}
