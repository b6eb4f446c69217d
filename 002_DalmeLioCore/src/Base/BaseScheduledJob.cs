/*
 * Adapts a Quartz job to a typed parameter object. Execute copies the job's data map into a
 * dictionary, turns it into JSON and back into T, then hands that object and the context to the
 * subclass's abstract Execute. Exceptions reach Quartz unchanged.
 */
using DalmeLio.Core.Services;
using Newtonsoft.Json;
using Quartz;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalmeLio.Core.Base
{
    public abstract class BaseScheduledJob<T> : IJob where T: BaseScheduledJobParameters
    {
        public Task Execute(IJobExecutionContext context)
        {
            try
            {                
                var converted = JsonConvert.SerializeObject(
                    context.JobDetail.JobDataMap.ToDictionary(a => a.Key, a => a.Value)
                    , Formatting.Indented);

                // Data map keys must match T's JSON property names; by default unmatched keys are
                // ignored and missing ones leave T's defaults.
                var parameters = (T)JsonConvert.DeserializeObject(converted, typeof(T));

                return Execute(parameters, context);
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected Task CancelJob()
        {
            return Task.CompletedTask;
        }

        protected abstract Task Execute(T data, IJobExecutionContext context);

    }
}
