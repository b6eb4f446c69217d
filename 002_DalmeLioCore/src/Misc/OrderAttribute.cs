/*
 * Attribute allowed only on classes; it holds one integer, set through the constructor and exposed
 * as a read-write Value.
 */
using System;

namespace DalmeLio.Core.Misc
{
    [AttributeUsage(AttributeTargets.Class)]
    public class OrderAttribute : Attribute
    {
        private int _value;

        public OrderAttribute(int value)
        {
            Value = value;
        }

        public int Value
        {
            get => _value;
            set => _value = value;
        }
    }
}
