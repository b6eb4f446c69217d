using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;

using Omu.ValueInjecter;
using Serilog;
using RalroRel;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// Base for per-account storage drivers. Every operation defaults to throwing
    /// NotSupportedException or returning a neutral value, so a driver overrides only what its
    /// provider can do and reports that through the Support flags.
    /// </summary>
    public abstract class ApiBase
    {
        private readonly AccountBase fx;
        private ITriggerService fy;
        private ISettingsService fz;

        protected const string RootPath = "/";
        /// <summary>
        /// The account is fixed for the lifetime of the instance; ApiProvider creates one instance
        /// per account ID.
        /// </summary>
        protected ApiBase(AccountBase acc)
        {
            fx = acc;
        }
        public virtual TransferSupport CopySupport => TransferSupport.None;

        public virtual TransferSupport MoveSupport => TransferSupport.None;

        /// <summary>
        /// Whether the provider's driver can search across the whole account
        /// without traversing folders. Defaults to false.
        /// </summary>
        public virtual bool SupportNativeSearch => false;

        /// <summary>
        /// The provider implements <see cref="Search"/> as a real folder-scoped
        /// search. Defaults to true.
        /// </summary>
        public virtual bool SupportSearchWithinFolder => true;

        public virtual bool ThumbnailsSupport => true;

        public virtual bool ShareByLinkSupport => false;
        public virtual bool ShareByLinkSupportsFolders => true;

        /// <summary>
        /// True when <see cref="FileEntryBase.ID"/> is a stable persistent
        /// reference the driver can later resolve back into a <see cref="FileEntryBase"/>
        /// via <see cref="GetItemById"/>. Defaults to false.
        /// </summary>
        public virtual bool SupportsItemIdReference => false;

        /// <summary>
        /// Driver implements <see cref="ResolvePath"/> — i.e. it can map a forward-slash
        /// filesystem-style path back to a <see cref="FileEntryBase"/>. Defaults to false.
        /// </summary>
        public virtual bool SupportsPathResolve => false;

        protected AccountBase ServiceAccount => fx;

        public ITriggerService TriggerService
        {
            get => fy;
            set => fy = value;
        }

        public ISettingsService SettingsService
        {
            get => fz;
            set => fz = value;
        }

        public virtual Task<FileEntryBase> Copy(FileEntryBase item, FileEntryBase destinationFolder,
            string name)
        {
            throw new NotSupportedException();
        }
        public virtual Task<FileEntryBase> CreateDirectory(string name, FileEntryBase parent)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Driver-scoped factory for fresh <see cref="FileEntryBase"/> instances.
        /// Resolves the concrete subtype registered under this account's provider
        /// via <see cref="AccountsProvider.GetServiceExportedType"/>. Falls back to
        /// the base type when none is registered.
        /// </summary>
        public FileEntryBase CreateFileEntry()
        {
            // Non-public constructors are allowed and the account ID is passed as the only
            // argument, so every registered entry type needs a constructor taking that ID.
            return (FileEntryBase)Activator.CreateInstance(
                AccountsProvider.Instance.GetServiceExportedType(ServiceAccount.ProviderName, ab.fq(-1597619209))
                ?? typeof(FileEntryBase),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                null,
                new object[] { ServiceAccount.ID },
                null);
        }

        public virtual Task<List<FileEntryBase>> GetFolderContent(FileEntryBase folder)
        {
            throw new NotSupportedException();
        }

        public async Task<FileEntryBase> GetPreviewFile(FileEntryBase file)
        {
            var url = await GetThumbnailUrl(file);

            // No thumbnail URL means no preview; callers get null, not an exception.
            if (url == null)
            {
                return null;
            }

            // The preview entry is built by the web-file account's driver rather than this one,
            // and it is set through dynamic because its members belong to that driver's entry
            // type.
            dynamic previewFile = ApiProvider.GetApi(AccountsProvider.Instance.WebFileAccount).CreateFileEntry();

            previewFile.ThumbnailUrl = url;
            // Random suffix in 0..999, so two previews can share an ID.
            previewFile.ID = string.Format(ab.fq(-1597619333), CommonHelper.RandomInt(1000));
            // A size of -1 marks the size as unknown.
            previewFile.Size = -1;

            // Fetching the thumbnail later goes back through this driver's SignRequest, so the
            // request carries this account's credentials.
            previewFile.NetworkRequest = (Func<HttpClient, Task>)SignRequest;

            return previewFile;
        }

        public virtual Task<StorageQuota> GetQuota(FileEntryBase folder)
        {
            return Task.FromResult<StorageQuota>(null);
        }

        /// <summary>
        /// Driver-native ID used for the account's root folder. Defaults to RootPath.
        /// </summary>
        protected virtual string GetRootDirectoryId()
        {
            return RootPath;
        }

        public FileEntryBase GetRootFolder()
        {
            var folder = CreateFileEntry();

            // The ID comes from the driver, but FullName is always RootPath, so paths stay uniform
            // across providers.
            folder.ID = GetRootDirectoryId();
            folder.Name = ServiceAccount.Title;
            folder.FullName = RootPath;
            folder.Type = StorageEntryType.Root;
            folder.IsDirectory = true;

            return folder;
        }

        public virtual Task<string> GetShareLink(FileEntryBase item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an error message if the given name is not a valid entry name on this provider,
        /// or null if validation passes. The default rejects path separators, control chars
        /// and the reserved "." / ".." names; null or blank names are not rejected here.
        /// Drivers can override to add provider-specific rules.
        /// </summary>
        public virtual string ValidateItemName(string name)
        {
            // Blank names pass here, so callers must reject empty input on their own.
            if (string.IsNullOrWhiteSpace(name)) return null;
            if (name.IndexOf('/') >= 0) return ab.fq(-1597619249);
            if (name == ab.fq(-1597619668) || name == ab.fq(-1597619660)) return ab.fq(-1597619653);
            foreach (var c in name)
            {
                if (char.IsControl(c)) return ab.fq(-1597619610);
            }
            return null;
        }
        public virtual bool SupportsRemoveFromShared => false;
        public virtual Task RemoveFromShared(FileEntryBase item)
        {
            throw new NotSupportedException();
        }
        public virtual Task<List<FileEntryBase>> GetSpecialFolderContent(FileEntryBase folder)
        {
            throw new NotSupportedException();
        }

        protected virtual Task<string> GetThumbnailUrl(FileEntryBase file)
        {
            return Task.FromResult(file.ThumbnailUrl);
        }

        /// <summary>
        /// Static, so token refreshes are serialized across every account and driver, not only
        /// within one instance.
        /// </summary>
        private static readonly SemaphoreSlim fw = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Refreshes the account's bearer token. Concurrent callers are serialized,
        /// and the refresh is skipped when another caller has already replaced the token.
        /// </summary>
        public async Task RefreshTokens()
        {
            // Only drivers that implement ITokenRefresh can refresh; the cast to OAuthAccountBase
            // below assumes such drivers always serve OAuth accounts.
            if (!(this is ITokenRefresh oauthApiBase))
            {
                throw new NotSupportedException(string.Format(ab.fq(-1597619295), this));
            }

            var account = (OAuthAccountBase)ServiceAccount;
            // The token is read before waiting on the lock, so a caller that queued behind a
            // finished refresh sees a changed token and skips its own refresh.
            var initialToken = account.Tokens.AccessToken;

            await fw.WaitAsync();
            try
            {
                // Double-check: another task may have refreshed the tokens while we were waiting
                if (account.Tokens.AccessToken == initialToken)
                {
                    await oauthApiBase.RefreshToken();
                    // The refreshed tokens are saved only after a successful refresh; if
                    // RefreshToken throws, nothing is saved and the lock is still released.
                    AccountsProvider.Instance.Update(account);
                }
            }
            finally
            {
                fw.Release();
            }
        }
        /// <summary>
        /// Moves <paramref name="item"/> into <paramref name="destinationFolder"/> under <paramref name="name"/>.
        /// </summary>
        public virtual Task Move(FileEntryBase item, FileEntryBase destinationFolder, string name)
        {
            throw new NotSupportedException(ab.fq(-1597619640));
        }

        /// <summary>
        /// Returns response for given HTTP request. Called by SendSignedRequestAsync method.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="readResponse">Indicates whether response content should be read inside this method.</param>
        /// <returns></returns>
        public virtual Task GetResponseAsync(HttpClient client, bool readResponse)
        {
            return client.GetResponseAsync(readResponse);
        }

        /// <summary>
        /// Performs signed/unsigned requests.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="sign">Indicates whether request should be signed.</param>
        /// <param name="readResponse">Indicates whether response content should be read inside this method.</param>
        /// <returns></returns>
        public async Task ProcessRequestAsync(HttpClient client, bool sign, bool readResponse)
        {
            if (sign)
            {
                await SignRequest(client);
            }

            await GetResponseAsync(client, readResponse);

            // Checked only after the response has been received; drivers override
            // ThrowExceptionIfNeeded to turn error bodies into exceptions.
            ThrowExceptionIfNeeded(client.ResponseText);
        }

        /// <summary>
        /// Throws an appropriate exception if the response text contains error details.
        /// </summary>
        protected virtual void ThrowExceptionIfNeeded(string clientResponseText)
        {
        }

        public virtual Task Remove(FileEntryBase item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Refills the fields of <paramref name="item"/> from a fresh fetch of provider state,
        /// leaving fields that the fresh copy has as null untouched.
        /// </summary>
        public async Task UpdateItemProperties(FileEntryBase item)
        {
            var fullItem = await GetItem(item.ID);

            if (fullItem == null)
            {
                // A null from GetItem is treated as a failure here, unlike GetItemById, which
                // passes null through.
                throw new Exception(ab.fq(-1597619311));
            }

            // Null values in the fresh copy leave the existing values in place, so a field the
            // provider omits is never cleared.
            item.InjectFrom<AvoidNullPropsValueInjection>(fullItem);
        }

        protected virtual Task<FileEntryBase> GetItem(string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns item by its ID from remote storage, or null if a remote storage item
        /// with such ID doesn't exist.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<FileEntryBase> GetItemById(string id)
        {
            try
            {
                return await GetItem(id);
            }
            catch (HttpRequestExceptionEx ex) when (ex.Code == 404 || ex.Code == 410)
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves a forward-slash absolute path (the same shape as
        /// <see cref="FileEntryBase.FullName"/>) into the matching <see cref="FileEntryBase"/>.
        /// The default implementation throws.
        /// </summary>
        public virtual Task<FileEntryBase> ResolvePath(string fullName)
        {
            throw new NotSupportedException();
        }
        public virtual Task Rename(FileEntryBase item, string name)
        {
            throw new NotSupportedException();
        }

        public virtual Task<List<FileEntryBase>> Search(FileEntryBase directory, string q)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Readies account for signed HTTP request by addig appropriate headers
        /// to the provided HttpClient and opionally waits for server response to
        /// read it in the background.
        /// </summary>
        /// <returns></returns>
        public Task SendSignedRequestAsync(HttpClient client)
        {
            return ProcessRequestAsync(client, true, true);
        }

        /// <summary>
        /// Readies the account for unsigned HTTP request by addig appropriate headers
        /// to the provided HttpClient and opionally waits for server response to
        /// read it in the background.
        /// </summary>
        /// <returns></returns>
        public Task SendUnsignedRequestAsync(HttpClient client)
        {
            return ProcessRequestAsync(client, false, true);
        }

        /// <summary>
        /// Adds necessary authorization headers, cookies, etc. to the provided HttpClient.
        /// </summary>
        /// <returns></returns>
        public virtual Task SignRequest(HttpClient client)
        {
            return Task.CompletedTask;
        }
    }
}
