namespace DalmeLio.Models.Jobs
{
    /// <summary>
    /// A job's health derived by RunHealthCalculator from its recent run outcomes.
    /// </summary>
    public enum RunHealth
    {
        Healthy = 0,
        Warning = 1,
        Failed = 2,
        NeverRun = 3,
        Paused = 4,
        // Other names callers use for the same values.
        Ok = Healthy
    }
}
