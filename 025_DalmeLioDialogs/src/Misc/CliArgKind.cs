namespace DalmeLio.Dialogs.Misc;

/// <summary>
/// How the command builder asks for a CLI argument's value.
/// </summary>
public enum CliArgKind {
    Text,
    Int,
    Flag,
    StoragePath,
    LocalFile,
    LocalFolder,
}
