using System.Collections.Generic;

namespace DalmeLio.Dialogs.Misc;

/// <summary>
/// One DalmeLioCLI verb as read from the CLI assembly's CommandLine attributes.
/// </summary>
public sealed class CliVerbInfo {
    /// <summary>Verb name.</summary>
    public string Name { get; set; }

    /// <summary>Verb aliases.</summary>
    public string[] Aliases { get; set; } = System.Array.Empty<string>();

    /// <summary>Localized verb description.</summary>
    public string HelpText { get; set; }

    /// <summary>
    /// Only the "upload" verb sets this, compared case-insensitively.
    /// </summary>
    public bool CreatesTargetByName { get; set; }

    /// <summary>Value arguments ordered by index, then options.</summary>
    public IReadOnlyList<CliArgInfo> Args { get; set; } = System.Array.Empty<CliArgInfo>();

    /// <summary>
    /// Example: Name "copy" with aliases "cp" and "c" displays as "copy (cp, c)".
    /// </summary>
    public string DisplayName {
        get {
            if (Aliases == null || Aliases.Length == 0) {
                return Name;
            }
            return $"{Name} ({string.Join(", ", Aliases)})";
        }
    }

    /// <summary>
    /// Same alias list as DisplayName, but with a leading space, for appending after a separately
    /// shown name.
    /// </summary>
    public string AliasDisplay {
        get {
            if (Aliases == null || Aliases.Length == 0) {
                return string.Empty;
            }
            return $" ({string.Join(", ", Aliases)})";
        }
    }

    public override string ToString() => DisplayName;
}
