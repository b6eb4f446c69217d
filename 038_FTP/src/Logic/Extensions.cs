/*
 * Holds fixed message texts for FTP errors and a check for whether an account has a home path set.
 */
using ComponentPro.Net;
using DalmeLio.Core.Base;
using DalmeLio.Core.Extensions;
using System;

namespace FTP.Logic
{
    public static class Exceptions
    {
        public static string PermissionDenied => "Access is denied.";

        public static string CannotCreateFolder => "Unable to create a folder.";
    }
    public static class Extensions
    {
        public static bool HasHomePath(this Account account)
        {
            // A home path of only spaces counts as none.
            return !String.IsNullOrEmpty(account.HomePath) && account.HomePath.Trim() != String.Empty;
        }

    }
}
