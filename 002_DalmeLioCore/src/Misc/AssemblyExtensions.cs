using System;
using System.Linq;
using System.Reflection;

namespace DalmeLio.Core.Misc
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The public types of the assembly. Where some can't be loaded (a WPF part on a machine
        /// without WPF, e.g. the CLI on Linux), the ones that can.
        /// </summary>
        public static Type[] GetLoadableExportedTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (Exception)
            {
                try
                {
                    return assembly.GetTypes().Where(t => t.IsPublic).ToArray();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    return ex.Types.Where(t => t != null && t.IsPublic).ToArray();
                }
            }
        }
    }
}
