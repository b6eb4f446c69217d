/*
 * Builds the process-wide Autofac container in a fixed order. Assemblies already loaded whose
 * names match the personal prefixes are registered first, then plugin DLLs found under each
 * submodule path, then the core services and MediatR. While assemblies are registered, it also
 * collects their Quartz jobs, MediatR handlers, initializable and finalizable types, and the first
 * IServicesRegistration type, which registers its own services. The container and the type lists
 * are static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Extras.Quartz;
using DalmeLio.Core.Models;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Security;
using DalmeLio.Core.Services;
using DalmeLio.Core.Services.Implementation;
using MediatR;
using MediatR.Pipeline;
using Quartz.Spi;
using Serilog;

namespace DalmeLio.Core.Base
{
    public static class ContainerService
    {
#region types/fields

/// <summary>
/// Null until Initialize has run, so GetContainer returns null before that.
/// </summary>
private static IContainer Container;
        /// <summary>
        /// File-name prefixes that decide which DLLs under a submodule path are loaded and which
        /// loaded assemblies are scanned.
        /// </summary>
        private static readonly string[] PersonalAssemblyPrefix = { "DalmeLio.", "Unotes.", "Midetro-Core." };
        /// <summary>
        /// These lists only grow, and Initialize does not clear them, so a second call appends each
        /// type again.
        /// </summary>
        private static readonly List<Type> InitializationTypes = new List<Type>();
        private static readonly List<Type> FinalizationTypes = new List<Type>();
        private static readonly List<string> CoreAssemblyPrefixes = new List<string>
        {
            "Autofac",
            "Serilog",
            "Quartz",
            "Midetro",
        };

#endregion

#region public methods

public static void AddCoreAssemblyPrefix(string prefix)
        {
            CoreAssemblyPrefixes.Add(prefix);
        }

        public static void Initialize(params string[] submodulesPath)
        {
            var builder = new ContainerBuilder();
            
            RegisterAssemblies(builder);

            //load container from submodule
            foreach(var path in submodulesPath)
            {
                // Creating a missing folder lets EnumerateFiles return nothing instead of throwing
                // DirectoryNotFoundException.
                if(!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                RegisterAssemblies(builder, path);
            }
            
            // Runs after plugin registrations, and Autofac makes the last registration the
            // default, so these core services win over a plugin registering the same interface.
            RegisterManagers(builder);
            RegisterMediator(builder);
            
            Container = builder.Build();
        }

        public static IContainer GetContainer()
        {
            return Container;
        }

        public static IEnumerable<Type> GetInitializationTypes()
        {
            return InitializationTypes;
        }

        public static IEnumerable<Type> GetFinalizationTypes()
        {
            return FinalizationTypes;
        }

#endregion

#region private methods

/// <summary>
        /// Search for plugins in the provided path recursively
        /// https://docs.microsoft.com/en-us/aspnet/core/mvc/advanced/extensibility (The 2nd half of this article is awesome on Ioc Services registration)
        /// </summary>
        private static void RegisterAssemblies(ContainerBuilder builder, string path)
        {
            var domainAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();

            // An empty path stops the whole Initialize with a plain Exception.
            if (string.IsNullOrEmpty(path))
                throw new Exception("External module lookup path is missing!");
            
            var pluginAssemblies = new List<Assembly>();
            // Searches all subfolders for DLLs and skips any path containing the RSA tool's name.
            foreach (var f in Directory.EnumerateFiles(path, "*.dll", SearchOption.AllDirectories).Where(x => !x.Contains("DalmeLio.Cryptography.RSA"))) // Don't load RSA tool
            {
                var fileInfo = new FileInfo(f);
                // Only DLLs named like "DalmeLio.Sync.dll" are kept; third-party files such as
                // "Newtonsoft.Json.dll" are skipped here.
                if (!PersonalAssemblyPrefix.Any(fileInfo.Name.StartsWith))
                    continue;
                
                Assembly assembly;
                try
                {
                    // If one file fails to load, it is logged and skipped, so the remaining
                    // plugins still register.
                    assembly = Assembly.LoadFrom(f);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while loading file \"{file}\"", f);
                    continue;
                }
                
                // A DLL copied into two subfolders has the same full name, so it is registered
                // once.
                if (!pluginAssemblies.Any(s => s.FullName == assembly.FullName))
                {
                    pluginAssemblies.Add(assembly);
                    AppDomain.CurrentDomain.Load(assembly.GetName());
                }
            }

            RegisterAssemblies(builder, pluginAssemblies);
        }
        
        private static void RegisterAssemblies(ContainerBuilder builder)
        {
            // Uses only assemblies already loaded into the AppDomain, so a core assembly that is
            // not yet loaded is not scanned. The simple name is matched with a dot appended, so the
            // program's own assembly "DalmeLio" (DalmeLio.exe) counts as well as "DalmeLio.Core".
            var domainAssemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => (a.GetName().Name + ".").StartsWithEx(PersonalAssemblyPrefix)).ToList();
            RegisterAssemblies(builder, domainAssemblies);
        }
        
        private static void RegisterAssemblies(ContainerBuilder builder, List<Assembly> domainAssemblies)
        {
            foreach (var domainAssembly in domainAssemblies)
            {
                var exportedTypes = domainAssembly.GetLoadableExportedTypes();
                builder.RegisterJobHandlers(domainAssembly);
                builder.RegisterMediatorHandlers(domainAssembly);
                // Only concrete classes are collected, so an interface deriving from
                // IInitializable is left out.
                InitializationTypes.AddRange(exportedTypes.Where(t => (t.IsClass && t.IsAssignableTo<IInitializable>() && !t.IsInterface)).ToList());
                FinalizationTypes.AddRange(exportedTypes.Where(t => (t.IsClass && t.IsAssignableTo<IFinalizable>() && !t.IsInterface)).ToList());

                // Only the first registration class in each assembly runs.
                // Activator.CreateInstance needs a public parameterless constructor and throws
                // MissingMethodException without one.
                var serviceRegistrationType = exportedTypes.FirstOrDefault(t => (t.IsClass && typeof(IServicesRegistration).IsAssignableFrom(t) && !t.IsInterface));
                if (serviceRegistrationType != null)
                {
                    //register services provided by assembly
                    var serviceRegistration = (IServicesRegistration)Activator.CreateInstance(serviceRegistrationType);
                    serviceRegistration.Register(builder);
                }
            }
        }
        
        private static void RegisterManagers(ContainerBuilder builder)
        {
            // The format "hh" is a 12-hour clock, so a start at 15:04:05 on 2 March 2024 gives
            // "240302030405-scheduler". The scheduler runs up to 10 jobs at once.
            var properties = new NameValueCollection
            {
                ["quartz.scheduler.instanceName"] = $"{DateTime.Now:yyMMddhhmmss}-scheduler",
                ["quartz.threadPool.threadCount"] = "10"
            };
            
            builder.RegisterModule(new QuartzAutofacFactoryModule
            {
                ConfigurationProvider = c => properties
            });
            
            // Not SingleInstance, so Autofac gives each resolve its own SchedulerService.
            builder.RegisterType<SchedulerService>().As<ISchedulerService>();

            // The core services every host needs (the start-up requests, triggers, temp files);
            // they live in this assembly and nothing else registers them.
            builder.RegisterType<Publisher>().AsSelf().SingleInstance();
            builder.RegisterType<TriggerService>().As<ITriggerService>().SingleInstance();
            builder.RegisterType<ModulesLifetimeService>().As<IModulesLifetimeService>().SingleInstance();
            builder.RegisterType<TempStorage>().As<ITempStorage>().SingleInstance();
            builder.RegisterType<ErrorReportService>().As<IErrorReportService>().SingleInstance();
        }

        private static void RegisterMediator(ContainerBuilder builder)
        {
            // register mediator instance and handlers inside core module
            builder.RegisterAssemblyTypes(typeof(IMediator).GetTypeInfo().Assembly).AsImplementedInterfaces();
            // Wraps every MediatR request pipeline in RequestExceptionProcessorBehavior.
            builder.RegisterGeneric(typeof(RequestExceptionProcessorBehavior<,>)).As(typeof(IPipelineBehavior<,>));
            // The context passed to a Register lambda is only valid during that resolve, so the
            // lasting IComponentContext is resolved and captured. ResolveOptional returns null for
            // unregistered handler types instead of throwing.
            builder.Register<ServiceFactory>(context =>
            {
                var ctx = context.Resolve<IComponentContext>();
                return type => ctx.ResolveOptional(type);
            });
        }

#endregion
    }
}
