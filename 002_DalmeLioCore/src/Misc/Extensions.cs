/*
 * General extension helpers. One turns an exception into a message for display, one creates a
 * randomly named working folder under a Backups folder in an account's storage, and one removes
 * collection items matching a predicate.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalmeLio.Core.Misc
{
    public static class Extensions
    {
        /// <summary>
        /// UiException and WebApiException give their own message. An HttpRequestExceptionEx with a
        /// "response" entry gives the Description of that body parsed as RequestError, or the raw
        /// body if parsing throws. Every other exception gives null.
        /// </summary>
        public static string GetMsg(this Exception exception)
        {
            if (exception is UiException || exception is WebApiException)
            {
                return exception.Message;
            }

            var ex = exception as RalroRel.HttpRequestExceptionEx;
            if (ex == null) { return null; }

            if (ex.Data?.Contains("response") != true)
            {
                return null;
            }
            var response = ex.Data["response"].ToString();
            try
            {
                var jsonObject = CommonHelper.ParseJsonObject<RequestError>(response);
                return jsonObject?.Description;
            }
            catch(Exception)
            {
                return response;
            }
        }

        /// <summary>
        /// Makes two attempts. The first looks up Backups by path, creating it under the root if
        /// absent, and adds a five-character random subfolder, with any exception swallowed. If
        /// that yields no folder, the second finds Backups by exact name in the root listing and
        /// retries, and its exceptions reach the caller.
        /// </summary>
        public async static Task<FileEntryBase> GetTempFolder(this AccountBase account)
        {
            var connectionManager = ConnectionManagerProvider.GetConnectionManager(account);
            var api = ApiProvider.GetApi(account);
            var root = api.GetRootFolder();
            FileEntryBase folder = null;

            try
            {
                var backupFolder = connectionManager.GetItemByPath("Backups", true);
                if (backupFolder == null)
                {
                    backupFolder = await connectionManager.CreateDirectory("Backups", root);
                }

                folder = await connectionManager.CreateDirectory(CommonHelper.RandomString(5), backupFolder);
            }
            catch (Exception)
            {
            }

            if (folder == null)
            {
                var content = await connectionManager.GetFolderContent(root);
                var backupFolder = content.FirstOrDefault(_ => _.Name == "Backups");
                if (backupFolder == null)
                {
                    backupFolder = await connectionManager.CreateDirectory("Backups", root);
                }

                folder = await connectionManager.CreateDirectory(CommonHelper.RandomString(5), backupFolder);
            }
            return folder;
        }

        /// <summary>
        /// Matches are collected into a list before removal, so the collection is not changed while
        /// being enumerated. Example: for {1,2,2,3} with x == 2 the list is [2,2], Remove runs
        /// twice and 2 is returned.
        /// </summary>
        public static int RemoveAll<T>(this ICollection<T> collection, Func<T, bool> match)
        {
            // Performance considerations, see https://codereview.stackexchange.com/a/89198
            IList<T> toRemove = collection.Where(match).ToList();
            foreach (var item in toRemove)
            {
                collection.Remove(item);
            }

            return toRemove.Count;
        }


    }
}
