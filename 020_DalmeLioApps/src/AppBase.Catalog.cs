namespace DalmeLio.Apps
{
    public abstract partial class AppBase
    {
        /// <summary>
        /// The name an app is remembered by in the extension associations (SettingsApps).
        /// </summary>
        public string Name => GetName();

        /// <summary>
        /// A built-in app is opened for its files before any app the user associated with the
        /// extension.
        /// </summary>
        public virtual bool IsBuiltInApp => false;

        /// <summary>
        /// Higher values list the app earlier among apps of the same kind in the open-with list.
        /// </summary>
        public virtual int Priority => 0;

        /// <summary>
        /// Where a new document made with this app is opened: an app that needs a storage account
        /// of its own opens it there, every other app on this PC.
        /// </summary>
        public virtual DocumentCreationBehavior GetCreateDocumentBehavior()
        {
            return HostStorageType == null ? DocumentCreationBehavior.OpenLocally : DocumentCreationBehavior.OpenWithStorage;
        }
    }
}
