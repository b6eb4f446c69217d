/*
 * Choices for handling a destination file that already exists.
 */
namespace DalmeLio.Transfers.Enums
{
    public enum FileExistsAction
    {
        Replace,
        Skip,
        /// <summary>
        /// Overwrite is an alias with the same value as Replace, so the two compare equal.
        /// </summary>
        Overwrite = Replace
    }
}
