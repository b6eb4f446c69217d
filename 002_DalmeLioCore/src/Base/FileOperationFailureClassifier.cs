/*
 * Turns an exception from a local file operation into a ConnectionFailure. Classify walks the
 * exceptions produced by ConnectionFailureClassifier.Unwrap and returns the first one that
 * ClassifyLeaf recognises. Known file-system errors become UserFix failures with localized text,
 * and anything unrecognised becomes AppFault carrying the outer exception's message. Except for
 * null input, the outer exception is attached to the result.
 */
using System;
using System.IO;
using System.Security;
using DalmeLio.Core.Localization;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Maps exceptions thrown by local file operations to a <see cref="ConnectionFailure"/>.
    /// </summary>
    public static class FileOperationFailureClassifier
    {
#region public methods

public static ConnectionFailure Classify(Exception exception)
        {
            // Null input gives an AppFault with neither a message nor an exception.
            if (exception == null)
                return new ConnectionFailure(ConnectionFailureKind.AppFault, null, null);

            foreach (var current in ConnectionFailureClassifier.Unwrap(exception))
            {
                var classified = ClassifyLeaf(current, exception);
                if (classified != null)
                    return classified;
            }

            return new ConnectionFailure(ConnectionFailureKind.AppFault, exception.Message, exception);
        }

        private static ConnectionFailure ClassifyLeaf(Exception current, Exception original)
        {
            switch (current)
            {
                // A UiException's message passes through as is, because Text only localizes keys
                // starting with "File_Error_".
                case UiException _:
                    return UserFix(current.Message, original);
                // These types derive from IOException, so they must come before the IOException
                // case; otherwise their specific messages would be lost.
                case DriveNotFoundException _:
                    return UserFix("File_Error_DestinationUnavailable", original);
                case DirectoryNotFoundException _:
                    return UserFix("File_Error_DestinationNotFound", original);
                case FileNotFoundException _:
                    return UserFix("File_Error_PathNotFound", original);
                case PathTooLongException _:
                    return UserFix("File_Error_PathTooLong", original);
                case UnauthorizedAccessException _:
                case SecurityException _:
                    return UserFix("File_Error_AccessDenied", original);
                case IOException ioException:
                    return ClassifyIo(ioException, original);
                default:
                    return null;
            }
        }

        private static ConnectionFailure ClassifyIo(IOException ioException, Exception original)
        {
            // Win32 codes arrive wrapped as 0x8007xxxx HRESULTs. For example,
            // ERROR_SHARING_VIOLATION (32) becomes 0x80070020, which is -2147024864.
            switch (ioException.HResult)
            {
                case -2147024875:   //ERROR_NOT_READY
                case -2147023784:   //ERROR_NO_MEDIA_IN_DRIVE
                    return UserFix("File_Error_PathNotFound", original);

                case -2147024864:   //ERROR_SHARING_VIOLATION
                case -2147024863:   //ERROR_LOCK_VIOLATION
                    return UserFix("File_Error_AccessDenied", original);

                case -2147024857:   //ERROR_HANDLE_DISK_FULL
                case -2147024784:   //ERROR_DISK_FULL
                    return UserFix("File_Error_DiskFull", original);

                default:
                    // Returning null lets Classify move on to the next unwrapped exception.
                    return null;
            }
        }

        private static ConnectionFailure UserFix(string message, Exception original)
        {
            return new ConnectionFailure(ConnectionFailureKind.UserFix, Text(message), original);
        }

        private static string Text(string message)
        {
            // Null, empty and non-key messages are returned unchanged; only "File_Error_" keys go
            // through Loc.Get.
            if (string.IsNullOrEmpty(message) || !message.StartsWith("File_Error_"))
                return message;

            return Loc.Get(message);
        }

#endregion
    }
}
