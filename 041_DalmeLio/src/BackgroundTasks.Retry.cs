using System;

public static partial class BackgroundTasks
{
    /// <summary>
    /// Pause before retry number <paramref name="attempt"/> (1-based) of starting or checking the
    /// local server: one second more for each attempt, so 1 s, 2 s, 3 s.
    /// </summary>
    private static TimeSpan RetryDelay(int attempt)
    {
        return TimeSpan.FromSeconds(attempt);
    }
}
