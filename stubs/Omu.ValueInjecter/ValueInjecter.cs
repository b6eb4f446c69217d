// Stub: a small replacement for Omu.ValueInjecter (not served by NuGet here).
// Only the members DalmeLio calls: LoopInjection.SetValue and obj.InjectFrom<T>(source),
// copying the readable source properties onto the writable target properties of the same
// name and type.
using System;
using System.Linq;
using System.Reflection;
using Omu.ValueInjecter.Injections;

namespace Omu.ValueInjecter.Injections
{
    public class LoopInjection
    {
        public object Map(object source, object target)
        {
            var targetProps = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var sp in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!sp.CanRead || sp.GetIndexParameters().Length > 0) continue;
                var tp = targetProps.FirstOrDefault(p => p.Name == sp.Name && p.CanWrite && p.PropertyType == sp.PropertyType && p.GetIndexParameters().Length == 0);
                if (tp != null) SetValue(source, target, sp, tp);
            }
            return target;
        }

        protected virtual void SetValue(object source, object target, PropertyInfo sp, PropertyInfo tp)
        {
            tp.SetValue(target, sp.GetValue(source, null), null);
        }
    }
}

namespace Omu.ValueInjecter
{
    public static class Mapper
    {
        public static object InjectFrom<T>(this object target, object source) where T : LoopInjection, new()
        {
            return new T().Map(source, target);
        }
    }
}
