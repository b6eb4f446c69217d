using System;

namespace DalmeLio.Core.Misc
{
    /// <summary>
    /// The group an account type is listed under in the add-account wizard.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GroupAttribute : Attribute
    {
        public GroupAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
