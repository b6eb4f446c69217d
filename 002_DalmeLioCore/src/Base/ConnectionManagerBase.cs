/*
 * Wraps one account's storage API so that each call is retried, can refresh tokens, and keeps the
 * account's local cache in step with the server. Every remote operation goes through
 * ExecuteApiCall, which passes it to RetryPolicy.ExecuteWithRetry along with
 * HandleErrorAndShouldRetry and GetRetryAfter, so those two methods decide whether and when a
 * failed call is repeated. When retrying ends in failure, the exception is logged according to its
 * classification and rethrown. After a call succeeds, the matching cache method records the
 * change. Folder listings also get their favorite flags set from the optional favorites service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using Microsoft.Extensions.Logging;
using RalroRel;
using Serilog;

namespace DalmeLio.Core.Base
{
    public partial class ConnectionManagerBase : IBuildUpInitialize
    {
        private readonly AccountBase _account;
        private readonly ApiBase _api;

        /// <summary>
        /// Optional; while it is null, favorite flags and favorite path updates are skipped.
        /// </summary>
        private IFavoritesService _favoritesService;

        public ConnectionManagerBase(AccountBase account)
        {
            _account = account;
            // The API is resolved once here, but Remove, RemoveFromShared and Rename call
            // ApiProvider.GetApi(Account) again on each call instead of using this field.
            _api = ApiProvider.GetApi(account);
        }

        protected AccountBase Account => _account;
        protected ApiBase Api => _api;

        public IFavoritesService FavoritesService
        {
            get => _favoritesService;
            set => _favoritesService = value;
        }

        public Task<StorageQuota> GetQuota(FileEntryBase folder) => Api.GetQuota(folder);

        public Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            return ExecuteApiCall(async () =>
            {
                var result = await Api.Copy(item, destinationFolder, name).ConfigureAwait(false);
                // A null name keeps the source name, so copying "a.txt" into "/docs" with no name
                // is cached under the combined path of "/docs" and "a.txt".
                var destinationPath = CommonHelper.PathCombine(destinationFolder.FullName, name ?? item.Name);
                Account.Cache.Copy(destinationPath, result);
                return result;
            }, $"Copy {item} to {destinationFolder} as {name}");
        }

        public Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            return ExecuteApiCall(async () =>
            {
                var result = await Api.CreateDirectory(name, parent).ConfigureAwait(false);
                var destinationPath = CommonHelper.PathCombine(parent.FullName, name);
                Account.Cache.CreateDirectory(destinationPath, result);
                return result;
            }, $"CreateDirectory {name} in {parent}");
        }

        public virtual async Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            // The cache is used only when ShouldUseCachedContent allows it and the cache actually
            // returns a list; otherwise the API result is stored in the cache before it is
            // returned.
            var cachedContent =
                (await ShouldUseCachedContent(folder).ConfigureAwait(false)) ?
                Account.Cache.GetFolderContent(folder) :
                null;
            if (cachedContent == null)
            {
                cachedContent = await ExecuteApiCall(async () =>
                {
                    var response = await Api.GetFolderContent(folder).ConfigureAwait(false);
                    Account.Cache.SetFolderContent(folder, response);
                    return response;
                }, $"GetFolderContent {folder}");
            }

            // Update favorites status
            if (FavoritesService != null && cachedContent != null)
            {
                foreach (var item in cachedContent)
                {
                    item.IsFavorited = FavoritesService.IsFavorited(item.FullName, Account);
                }
            }

            return cachedContent;
        }

        public virtual FileEntryBase GetItemByPath(string path, bool isDirectory)
        {
            return Account.Cache.GetItemByPath(path, isDirectory);
        }

        public async Task<FileEntryBase> Move(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            // The id is read before the move and is what selects the cache entry to drop
            // afterwards.
            var itemId = item.ItemId;
            await ExecuteApiCall(() => Api.Move(item, destinationFolder, name), $"Move {item} to {destinationFolder}");
            // A cache failure here is swallowed, so a move that succeeded on the server still
            // returns the item.
            CommonHelper.IgnoreExceptions(() => Account.Cache.Remove(itemId));

            // The local object is renamed only when a new name is given, and this happens before
            // the favorite path update so that the update sees the new name.
            if (name != null)
            {
                CommonHelper.RenameItem(item, name);
            }
            CommonHelper.IgnoreExceptions(() => FavoritesService?.UpdateFavoritePath(item));
            return item;
        }

        public async Task Remove(FileEntryBase item)
        {
            await ExecuteApiCall(() => ApiProvider.GetApi(Account).Remove(item), "Remove");
            // Unlike Move and RemoveFromShared, this cache removal is not wrapped, so a cache
            // error propagates even though the server removal succeeded.
            Account.Cache.Remove(item.ItemId);
        }

        public async Task RemoveFromShared(FileEntryBase item)
        {
            await ExecuteApiCall(() => ApiProvider.GetApi(Account).RemoveFromShared(item), $"RemoveFromShared {item}");
            CommonHelper.IgnoreExceptions(() => Account.Cache.Remove(item.ItemId));
        }

        public async Task Rename(FileEntryBase item, string newName)
        {
            await ExecuteApiCall(() => ApiProvider.GetApi(Account).Rename(item, newName), $"Rename {item} to {newName}");
            // The new path keeps the old parent, e.g. "/docs/a.txt" renamed to "b.txt" becomes
            // "/docs/b.txt".
            var newPath = CommonHelper.PathCombine(CommonHelper.GetParent(item.FullName), newName);
            Account.Cache.Rename(item, newPath);
        }

        public virtual IEnumerable<FileEntryBase> GetSpecialFolders()
        {
            return Enumerable.Empty<FileEntryBase>();
        }

        private async Task<T> ExecuteApiCall<T>(Func<Task<T>> apiCall, string operationDescription)
        {
            try
            {
                return await RetryPolicy.ExecuteWithRetry(3,
                    apiCall,
                    HandleErrorAndShouldRetry,
                    GetRetryAfter,
                    true,
                    CancellationToken.None);
            }
            catch (Exception ex)
            {
                LogOperationException(ex, operationDescription);
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        private async Task ExecuteApiCall(Func<Task> apiCall, string operationDescription)
        {
            try
            {
                // The void call is adapted to the generic retry signature by returning a dummy
                // true.
                await RetryPolicy.ExecuteWithRetry(3,
                    async () =>
                    {
                        await apiCall();
                        return true;
                    },
                    HandleErrorAndShouldRetry,
                    GetRetryAfter,
                    true,
                    CancellationToken.None);
            }
            catch (Exception ex)
            {
                LogOperationException(ex, operationDescription);
                throw;
            }
        }

        private void LogOperationException(Exception ex, string operationDescription)
        {
            var classification = FileOperationFailureClassifier.Classify(ex);
            // Reportable failures are logged as errors with the exception; expected ones go out at
            // Information level with their kind and message only.
            if (classification.IsReportable)
            {
                Log.Error(ex, $"Operation on {Account} failed on {operationDescription}");
                return;
            }

            Log.Information("Operation on {Account} failed as expected on {Operation} because of {Kind}: {Message}",
                Account,
                operationDescription,
                classification.Kind,
                ex.Message);
        }

        public virtual Task<bool> ShouldRetry(Exception ex)
        {
            return RetryPolicy.IsTransientException(ex);
        }

        private async Task<bool> TryRefreshTokens(Exception ex)
        {
            // A refresh happens only for a 401 from an API that implements ITokenRefresh.
            if (ex is HttpRequestExceptionEx httpEx && httpEx.Code == 401 && Api is ITokenRefresh)
            {
                await Api.RefreshTokens();
                return true;
            }

            return false;
        }

        public async Task<bool> HandleErrorAndShouldRetry(Exception ex)
        {
            // Short-circuits, so after a successful token refresh the call is retried without
            // consulting ShouldRetry.
            return (await TryRefreshTokens(ex)) || await ShouldRetry(ex);
        }

        public virtual TimeSpan? GetRetryAfter(Exception ex)
        {
            // Check for HTTP exception with Retry-After header
            if (ex is HttpRequestExceptionEx httpEx)
            {
                var retryAfter = httpEx.GetHeader("Retry-After");
                if (!string.IsNullOrEmpty(retryAfter))
                {
                    // Retry-After may hold either a number of seconds or a date: "120" gives two
                    // minutes, and a date gives the time left until it, which is negative if that
                    // date has already passed.
                    if (int.TryParse(retryAfter, out var seconds))
                    {
                        return TimeSpan.FromSeconds(seconds);
                    }

                    if (DateTime.TryParse(retryAfter, out var date))
                    {
                        return date - DateTime.UtcNow;
                    }
                }
            }

            // Null when there is no header or it cannot be parsed, which leaves the delay to
            // RetryPolicy.
            return null;
        }

        public void OnBuiltUp()
        {
        }
    }
}
