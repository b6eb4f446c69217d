/*
 * Class-level attribute holding a read-only integer priority, which is 1000 when none is given.
 */
using System;

namespace DalmeLio.Core.Models
{
    [AttributeUsage(AttributeTargets.Class)]
    public class OrderPriority:Attribute
    {

        public OrderPriority(int priority = 1000)
        {
            Priority = priority;
        }

        public int Priority { get; private set; }
    }
}
