namespace DalmeLio.Core.Models.Settings
{
    public enum FailedTransferTimeoutMode
    {
        /// <summary>
        /// Exponential is first, so it is the default value.
        /// </summary>
        Exponential,
        Fixed
    }

    public enum TempFolderType
    {
        AppManaged,
        System,
        Custom
    }
}
