using System;
using System.Collections.Generic;
using DalmeLio.Core.Cache;
using DalmeLio.Core.Models;
using Newtonsoft.Json;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// A storage account of one provider plug-in. The provider is the plug-in assembly that holds
    /// the concrete account type; its exported Api, ConnectionManager and FileEntry types are
    /// found by that name.
    /// </summary>
    [Serializable]
    public abstract class AccountBase
    {
        protected AccountBase()
        {
        }

        public int ID { get; set; }

        public string Title { get; set; }

        public int OrderIndex { get; set; }

        public StorageQuota Quota { get; set; }

        public Dictionary<string, string> DynamicProps { get; set; }

        [JsonIgnore]
        [LiteDB.BsonIgnore]
        public ICacheManager Cache { get; set; }

        public abstract string ProviderDisplayName { get; }

        public virtual ServiceAccountType AccountType => ServiceAccountType.GeneralAccount;

        /// <summary>
        /// The name of the plug-in assembly that holds the account type.
        /// </summary>
        [JsonIgnore]
        [LiteDB.BsonIgnore]
        public string ProviderName => GetType().Assembly.GetName().Name;

        [JsonIgnore]
        [LiteDB.BsonIgnore]
        public virtual string SmallLogoResourcePath => $"pack://application:,,,/{ProviderName};component/Resources/logo_small.png";

        public override string ToString() => Title ?? ProviderDisplayName;
    }

    public enum ServiceAccountType
    {
        Unknown,
        GeneralAccount,
        UploadAccount,
        DownloadAccount,
        StoreAccount,
        SimpleStorage,
        FlashDiskDevice,
        Bucket,
        Ftp,
        Sftp,
        GDrive
    }
}
