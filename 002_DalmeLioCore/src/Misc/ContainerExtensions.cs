/*
 * Extension helpers over Autofac. BuildUp injects properties into an existing object using the
 * container from ContainerService and then lets the object finish its own setup. The two query
 * methods read a built container's component registry, by assignable type or by service key. The
 * two registration methods scan an assembly on a ContainerBuilder, so they must run before the
 * container is built.
 */
using Autofac;
using Autofac.Core;
using Autofac.Extras.Quartz;
using Autofac.Features.Scanning;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DalmeLio.Core.Misc
{
    public static class ContainerExtensions
    {
        #region Generic
        /// <summary>
        /// Sets the object's properties from the shared container. If the result implements
        /// IBuildUpInitialize, it then calls OnBuiltUp, so that code runs only after the
        /// dependencies are set. Any exception reaches the caller unchanged.
        /// </summary>
        public static T BuildUp<T>(this T obj, bool forceObjectType = false)
        {
            try
            {
                var container = ContainerService.GetContainer();

                T result = default;
                if (forceObjectType)
                {
                    result = container.InjectProperties(obj);
                }

                result = container.InjectProperties(obj);

                if (result is IBuildUpInitialize)
                {
                    (result as IBuildUpInitialize).OnBuiltUp();
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the concrete LimitType of each registration assignable to type. A registration
        /// is left out when any of its metadata values equals typeof(DisabledAttribute). A type
        /// registered twice appears twice in the list.
        /// </summary>
        public static List<Type> GetTypesAssignableByType(this IContainer container, Type type)
        {
            return container.ComponentRegistry.Registrations
                .Where(_ => type.IsAssignableFrom(_.Activator.LimitType) && !_.Target.Metadata.Any(d => d.Value.Equals(typeof(DisabledAttribute))))
                .ToList()
                .Select(_ => _.Target.Activator.LimitType)
                .ToList();
        }

        /// <summary>
        /// Matches registrations that expose a KeyedService whose key equals key. A key of another
        /// type, such as an enum, never equals a string, so it is not matched.
        /// </summary>
        public static List<Type> GetTypesByKey(this IContainer container, string key)
        {
            return container.ComponentRegistry.Registrations
                .Where(_ => _.Target.Services.Any(s => s is KeyedService keyedService && keyedService.ServiceKey.Equals(key)))
                .ToList()
                .Select(_ => _.Target.Activator.LimitType)
                .ToList();
        }
        #endregion

        #region MediatR



        /// <summary>
        /// For each of the four open generic MediatR interfaces, scans the assembly for types
        /// closing it and registers them under all their interfaces. A class closing two of them is
        /// registered by both scans.
        /// </summary>
        public static void RegisterMediatorHandlers(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var closedType in new[] {                
                typeof(MediatR.IRequestHandler<,>),
                typeof(MediatR.Pipeline.IRequestExceptionHandler<,,>),
                typeof(MediatR.Pipeline.IRequestExceptionAction<,>),
                typeof(MediatR.INotificationHandler<>),
            })
            {
                builder.RegisterAssemblyTypes(assembly)
                .AsClosedTypesOf(closedType).AsImplementedInterfaces();
            }
        }
        #endregion
        #region Quartz
        /// <summary>
        /// QuartzAutofacJobsModule registers the assembly's Quartz job types, so the scheduler can
        /// resolve them from the container.
        /// </summary>
        public static void RegisterJobHandlers(this ContainerBuilder builder, Assembly assembly)
        {

            builder.RegisterModule(new QuartzAutofacJobsModule(assembly));
        }
        #endregion
    }
}
