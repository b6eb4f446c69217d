/*
 * Supplies a parameterless concrete scheduled job parameters type that adds nothing to its base.
 */
using DalmeLio.Core.Services;

internal sealed class DefaultScheduledJobParameters : BaseScheduledJobParameters
{
    public DefaultScheduledJobParameters()
    {
    }
}
