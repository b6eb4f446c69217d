using DalmeLio.Core.Services;
using Newtonsoft.Json.Linq;
using Quartz;

namespace DalmeLio.Core.Misc.Scheduler
{
    public static class JobBuilderExtensions
    {
        /// <summary>
        /// Stores the parameters' properties in the job's data map, from where
        /// BaseScheduledJob reads them back into the parameters type.
        /// </summary>
        public static JobBuilder FillParameters(this JobBuilder builder, BaseScheduledJobParameters parameters)
        {
            var data = new JobDataMap();
            foreach (var property in JObject.FromObject(parameters).Properties())
            {
                data[property.Name] = property.Value is JValue value ? value.Value : property.Value.ToString(Newtonsoft.Json.Formatting.None);
            }
            return builder.UsingJobData(data);
        }
    }
}

namespace Quartz
{
    /// <summary>
    /// The group names under which the program's jobs and triggers are scheduled.
    /// </summary>
    public static class DefaultScheduleOptions
    {
        public const string GroupId = "DalmeLio";

        public const string JobDataGroupId = "DalmeLio.Triggers";
    }
}
