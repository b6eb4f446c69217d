namespace DalmeLio.Features
{
    /// <summary>
    /// Names the assembly that holds the program's features (launch verbs, start-up requests, services
    /// registration); the features of 018 and 041 are built into DalmeLio.exe, so it is the program's
    /// own assembly. Referencing the type makes sure the assembly is loaded before it is scanned.
    /// </summary>
    public static class FeaturesAssemblyMarker
    {
    }
}
