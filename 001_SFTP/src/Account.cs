using System;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Security;
using Newtonsoft.Json;
using SFTP.Models;

namespace SFTP;

/// <summary>
///     Represents user account on a SFTP service.
/// </summary>
[Serializable]
[Group("")]
[Order(2)]
public class Account : PasswordAuthAccountBase, IServerAccount {
    /// <summary>
    ///     Creates a new instance of the <see cref="Account" /> class.
    /// </summary>
    public Account() {
    }

    /// <summary>
    ///     Gets a service provider display name.
    /// </summary>
    public override string ProviderDisplayName => LocKeys.Sftp;

    /// <summary>
    ///     Gets underlying file transfer account type.
    /// </summary>
    public override ServiceAccountType AccountType => ServiceAccountType.Sftp;

    /// <summary>
    ///     Gets or sets host address.
    /// </summary>
    [JsonProperty("Host")]
    public string Host { get; set; }

    /// <summary>
    ///     Gets or sets port.
    /// </summary>
    [JsonProperty("Port")]
    public int Port { get; set; }

    /// <summary>
    ///     Gets or sets authentication mode.
    /// </summary>
    [JsonProperty("AuthType")]
    public AuthType AuthType { get; set; }

    /// <summary>
    ///     Gets or sets private key file path if <see cref="AuthType" /> is <see cref="AuthType.PrivateKeyFile" />.
    /// </summary>
    [JsonProperty("PrivateKeyFilePath")]
    public string PrivateKeyFilePath { get; set; }

    /// <summary>
    ///     Gets or sets private key file passphrase if <see cref="AuthType" /> is <see cref="AuthType.PrivateKeyFile" />.
    /// </summary>
    [JsonProperty("PrivateKeyFilePassphrase")]
    [SensitiveData]
    public string PrivateKeyFilePassphrase { get; set; }

    /// <summary>
    ///     Gets or sets home path.
    /// </summary>
    [JsonProperty("HomePath")]
    public string HomePath { get; set; }
}
