namespace DalmeLio.Dialogs.Misc;

/// <summary>
/// One value argument or option of a CLI verb.
/// </summary>
public sealed class CliArgInfo {
    /// <summary>
    /// True for an option, false for a positional value argument.
    /// </summary>
    public bool IsOption { get; set; }

    /// <summary>
    /// Positional order of a value argument; left at zero for options.
    /// </summary>
    public int Index { get; set; }

    public string Name { get; set; }

    public string ShortName { get; set; }

    public string LongName { get; set; }

    public bool Required { get; set; }

    public string HelpText { get; set; }

    public CliArgKind Kind { get; set; }

    /// <summary>
    /// Set for an option that names the verb itself; the command builder never emits it.
    /// </summary>
    public bool IsVerb { get; set; }

    /// <summary>
    /// Set for value arguments whose name starts with "target".
    /// </summary>
    public bool SkipLocalPc { get; set; }
}
