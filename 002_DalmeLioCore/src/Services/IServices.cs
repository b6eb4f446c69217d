using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using Quartz;

namespace DalmeLio.Core.Services
{
    /// <summary>
    /// Pushes events to the MediatR notification handlers and to the in-process subscribers.
    /// </summary>
    public interface ITriggerService
    {
        Task Push<T>(T trigger);

        Task Subscribe<T>(object subscriber, Action<T> handler);

        Task Unsubscribe<T>(object subscriber, Action<T> handler = null);

        void UnsubscribeFromAll(object subscriber);
    }


    public interface ICacheService
    {
        T GetOrAdd<T>(string key, Func<T> factory);

        void Set(string key, object value);

        void Remove(string key);

        bool Exists(string key);

        void Clear();

        List<T> GetAllWithPrefix<T>(string prefix);

        T Get<T>(string key);

        List<KeyValuePair<string, object>> GetAllWithPrefixes(params string[] prefixes);

        void RemoveByPrefix(string prefix);

        bool ExistsByPrefix(string prefix);

        bool IsEmpty();
    }

    public interface ITempStorage
    {
        string GetTempPath(long? size);

        FileEntryBase GetTempFolder(long? size);

        void Cleanup();
    }

    public interface ISchedulerService
    {
        Task Start();

        Task Stop();

        Task<List<ScheduledJobInfo>> GetJobs();

        Task<bool> DeleteJob(string jobId);

        void Clear();

        Task ScheduleJob(Type type, BaseScheduledJobParameters parameters, ITrigger trigger = null);

        ITrigger GetTrigger(BaseScheduledJobParameters parameters);

        bool IsEmpty();

        Task RunJob(Type type, BaseScheduledJobParameters parameters);
    }

    public interface IModulesLifetimeService
    {
        Task InitializeServices();

        Task InitializeServices(params Type[] types);

        Task FinalizeServices();
    }

    /// <summary>
    /// Implemented once per plug-in assembly to register its services in the container.
    /// </summary>
    public interface IServicesRegistration
    {
        void Register(ContainerBuilder builder);
    }

    /// <summary>
    /// A request sent once at start-up, in the order of its <see cref="OrderPriority"/>.
    /// </summary>
    public interface IInitializable
    {
    }

    /// <summary>
    /// A request sent once at shut-down, in the order of its <see cref="OrderPriority"/>.
    /// </summary>
    public interface IFinalizable
    {
    }

    public interface IFavoritesService
    {
        bool IsFavorited(string fullName, AccountBase account);

        void UpdateFavoritePath(FileEntryBase item);

        Task<List<FileEntryBase>> GetAll();

        Task AddToFavorites(FileEntryBase item);

        Task RemoveFromFavorites(FileEntryBase item);

        Task<bool> IsAddedToFavorites(FileEntryBase item);
    }

    public class ScheduledJobInfo
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// Parameters of a Quartz job; they travel in the job's data map and are read back by
    /// <see cref="BaseScheduledJob{T}"/>.
    /// </summary>
    public class BaseScheduledJobParameters
    {
        public string JobId { get; set; }

        public int Priority { get; set; } = 5;

        public int? IntervalInSeconds { get; set; }

        public DateTime? StartTime { get; set; }

        public string CronExpression { get; set; }
    }
}
