using System.Reflection;
using Omu.ValueInjecter.Injections;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Omu <see cref="LoopInjection"/> that skips properties whose source value is null,
    /// so an injection won't overwrite target state with nulls.
    /// Used by <see cref="ApiBase.UpdateItemProperties"/>.
    /// </summary>
    public class AvoidNullPropsValueInjection : LoopInjection
    {
        protected override void SetValue(object source, object target, PropertyInfo sp, PropertyInfo tp)
        {
            // Null values are skipped, but default values such as 0 or false are still copied and
            // can overwrite target state.
            if (sp.GetValue(source, null) == null) return;
            base.SetValue(source, target, sp, tp);
        }
    }
}
