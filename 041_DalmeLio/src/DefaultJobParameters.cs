/*
 * Parameter type for scheduled jobs, adding nothing to its base class.
 */
using DalmeLio.Core.Services;

internal sealed class DefaultJobParameters : BaseScheduledJobParameters
{
    public DefaultJobParameters()
    {
    }
}
