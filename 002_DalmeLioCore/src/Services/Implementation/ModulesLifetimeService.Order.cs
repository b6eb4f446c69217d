using System;
using System.Reflection;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Services.Implementation;

public partial class ModulesLifetimeService
{
    /// <summary>
    /// The priority of a start-up or shut-down request; lower runs first, 1000 when unmarked.
    /// </summary>
    private static int Order(Type type)
    {
        return type.GetCustomAttribute<OrderPriority>()?.Priority ?? new OrderPriority().Priority;
    }
}
