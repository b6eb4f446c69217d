// Stub: a small replacement for Autofac.Extras.Quartz (not served by NuGet here).
// Only the members DalmeLio calls: QuartzAutofacFactoryModule registers ISchedulerFactory,
// IScheduler and a job factory that resolves jobs from the container;
// QuartzAutofacJobsModule registers the IJob types of an assembly.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace Autofac.Extras.Quartz
{
    public class QuartzAutofacFactoryModule : Module
    {
        public Func<IComponentContext, NameValueCollection> ConfigurationProvider { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new AutofacJobFactory(c.Resolve<ILifetimeScope>())).As<IJobFactory>().SingleInstance();
            builder.Register<ISchedulerFactory>(c =>
            {
                var properties = ConfigurationProvider?.Invoke(c);
                return properties == null ? new StdSchedulerFactory() : new StdSchedulerFactory(properties);
            }).SingleInstance();
            builder.Register(c =>
            {
                var scheduler = c.Resolve<ISchedulerFactory>().GetScheduler().GetAwaiter().GetResult();
                scheduler.JobFactory = c.Resolve<IJobFactory>();
                return scheduler;
            }).As<IScheduler>().SingleInstance();
        }
    }

    public class QuartzAutofacJobsModule : Module
    {
        private readonly Assembly[] _assemblies;

        public QuartzAutofacJobsModule(params Assembly[] assemblies)
        {
            _assemblies = assemblies;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(_assemblies).Where(t => typeof(IJob).IsAssignableFrom(t) && !t.IsAbstract).AsSelf().InstancePerDependency();
        }
    }

    internal class AutofacJobFactory : IJobFactory
    {
        private readonly ILifetimeScope _scope;

        public AutofacJobFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            // Resolves the job straight from the scope captured at registration; the
            // Autofac.Extras.Quartz factory instead opens a nested lifetime scope for each job run
            // and disposes that scope in ReturnJob, where this stub disposes only the job.
            return (IJob)_scope.Resolve(bundle.JobDetail.JobType);
        }

        public void ReturnJob(IJob job)
        {
            (job as IDisposable)?.Dispose();
        }
    }
}
