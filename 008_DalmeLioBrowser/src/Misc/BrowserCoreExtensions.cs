using System;
using System.Reflection;
using DalmeLio.Core.Models;

namespace DalmeLio.Browser.Misc
{
    /// <summary>
    /// Helpers the browser uses on core types.
    /// </summary>
    public static class BrowserCoreExtensions
    {
        /// <summary>
        /// The exception behind wrappers: the single inner exception of an AggregateException and
        /// the inner exception of a TargetInvocationException, unwrapped repeatedly.
        /// </summary>
        public static Exception GetOriginalException(this Exception exception)
        {
            var current = exception;
            while (current != null)
            {
                if (current is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                    current = aggregate.InnerExceptions[0];
                else if (current is TargetInvocationException invocation && invocation.InnerException != null)
                    current = invocation.InnerException;
                else
                    break;
            }

            return current;
        }

        /// <summary>
        /// Whether entries of this type hold other entries and are listed with the folders.
        /// </summary>
        public static bool IsDirectoryType(this StorageEntryType type)
        {
            switch (type)
            {
                case StorageEntryType.Directory:
                case StorageEntryType.RootDirectory:
                case StorageEntryType.ParentDirectory:
                case StorageEntryType.UpLink:
                case StorageEntryType.Account:
                case StorageEntryType.CloudRoot:
                case StorageEntryType.Drive:
                case StorageEntryType.DriveRoot:
                case StorageEntryType.EncryptedFolder:
                case StorageEntryType.FavoritesFolder:
                case StorageEntryType.Repository:
                case StorageEntryType.Share:
                case StorageEntryType.SpecialFolder:
                case StorageEntryType.StorageRoot:
                case StorageEntryType.VirtualFolder:
                    return true;
                default:
                    return false;
            }
        }
    }
}
