/*
 * Holds one FTP-family account's connection settings, serialized to JSON under fixed names. Api
 * reads Host, Port, SecurityMode, Certificate and HomePath from it. An Ssh SecurityMode selects
 * SFTP instead of FTP.
 */
using System;
using Newtonsoft.Json;
using DalmeLio.Core.Base;
using ComponentPro.Net;
using DalmeLio.Core.Misc;

namespace FTP
{
    [Serializable]
    [Group("")]
    public class Account : PasswordAuthAccountBase
    {
        public override string ProviderDisplayName => "FTP";
        public override ServiceAccountType AccountType => ServiceAccountType.Ftp;
        [JsonProperty("Host")]
        public string Host { get; set; }
        [JsonProperty("Port")]
        public int Port { get; set; }
        [JsonProperty("SecurityMode")]
        public SecurityMode SecurityMode { get; set; }
        [JsonProperty("Certificate")]
        public string Certificate { get; set; }
        [JsonProperty("HomePath")]
        public string HomePath { get; set; }
    }
}
