/*
 * Runs the storage plug-ins end to end against local servers: SFTP and FTP ports and credentials
 * come from servers.env, and the cloud plug-ins talk to a CloudServer whose URLs the test writes
 * into each plug-in's static endpoint fields first. Setup installs process-wide providers for app
 * info, accounts and settings around a local account and one remote, so each remote needs its own
 * Setup before its API is used. RoundTrip then runs one create, upload, list, rename, download and
 * remove sequence through the connection manager and Transfer. Individual tests add sign-in,
 * wrong-password refusals, several-file transfers and the command-line verbs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Transfers.Transfers;
using Xunit;

namespace DalmeLio.Tests
{
    /// <summary>
    /// The SFTP and FTP plug-ins against the local servers .ci/servers.sh starts on 127.0.0.1; the
    /// cloud plug-ins against the local stand-in of their APIs (stubs/CloudStorageServer).
    /// </summary>
    [Collection("Container")]
    public class ProviderTests
    {
        /// <summary>
        /// Returns a default-constructed instance for any settings type, so the plug-ins run with
        /// their default settings.
        /// </summary>
        private sealed class DefaultSettings : ISettingsService
        {
            public T GetSettings<T>() where T : SettingsBase => Activator.CreateInstance<T>();
        }

        /// <summary>
        /// Every folder the app asks for is the same temp folder, with the user database inside it.
        /// </summary>
        private sealed class DataFolder : IAppInfoService
        {
            public bool IsFirstLaunch => false;
            public string DataDir { get; } = ContainerFixture.TempFolder("data");
            public string InstallationDir => DataDir;
            public string UserDatabasePath => Path.Combine(DataDir, "user.db");
            public string TempDir => DataDir;
            public string Version => "1.0";
        }

        /// <summary>
        /// Reads KEY=VALUE lines, anew on each access; Split with a count of 2 keeps any later "="
        /// in the value, and a duplicate key makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> Servers =>
            File.ReadAllLines(Path.Combine(Environment.GetEnvironmentVariable("DALMELIO_SERVERS_DIR") ?? "/tmp/dalmelio-servers", "servers.env"))
                .Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);

        /// <summary>
        /// Account IDs start at 100 and rise with each Setup, so every remote in the process gets a
        /// new ID.
        /// </summary>
        private static int _nextId = 100;

        private static LocalPC.Account Setup(AccountBase remote)
        {
            // Reading the shared fixture's Container makes it start before anything else here
            // runs.
            _ = ContainerFixture.Container;
            Global.IsUnitTesting = true;
            // These providers are set through static calls, so each later Setup sets them again
            // for its own accounts.
            AppInfoProvider.Set(new DataFolder());
            var local = new LocalPC.Account { Cache = new NullCache() };
            var accounts = new TestAccounts(local);
            // The ID must be set before the account is added; the command-line paths name the
            // account by it.
            remote.ID = _nextId++;
            remote.Cache = new NullCache();
            accounts.AddNewAccount(remote);
            accounts.AccountTypes.Add(remote.GetType());
            AccountsProvider.SetProvider(accounts);
            // Default settings go onto the API object ApiProvider holds for this remote, after the
            // accounts provider is in place.
            ApiProvider.GetApi(remote).SettingsService = new DefaultSettings();
            return local;
        }

        /// <summary>
        /// Create a folder, upload into it, list, rename, download, then delete it.
        /// </summary>
        private static async Task RoundTrip(LocalPC.Account local, AccountBase remote)
        {
            var localManager = local.GetConnectionManager();
            var manager = remote.GetConnectionManager();
            var api = ApiProvider.GetApi(remote);
            var source = ContainerFixture.TempFolder("up");
            File.WriteAllText(Path.Combine(source, "a.txt"), "payload");

            // The first 8 hex digits of a new GUID keep folder names from clashing, giving a name
            // such as dl-3f9a0c1b.
            var folder = await manager.CreateDirectory("dl-" + Guid.NewGuid().ToString("N").Substring(0, 8), api.GetRootFolder());
            // Upload: a Transfer of a list of local entries into the remote folder, completed by
            // awaiting Start.
            await new Transfer(new List<FileEntryBase> { localManager.GetItemByPath(Path.Combine(source, "a.txt"), false) }, folder).Start();
            // Single fails the test unless the new folder holds exactly one entry, the uploaded
            // file.
            var file = (await manager.GetFolderContent(folder)).Single();
            Assert.Equal("a.txt", file.Name);

            // The renamed entry is used on, as the browser keeps it.
            await manager.Rename(file, "b.txt");
            Assert.Equal("b.txt", (await manager.GetFolderContent(folder)).Single().Name);

            var target = ContainerFixture.TempFolder("down");
            // The copy is expected to land as b.txt, which holds only if Rename updated file
            // itself.
            await new Transfer(new List<FileEntryBase> { file }, localManager.GetItemByPath(target, true)).Start();
            Assert.Equal("payload", File.ReadAllText(Path.Combine(target, "b.txt")));

            await manager.Remove(folder);
            // Removal is checked by name in a fresh listing of the root.
            Assert.DoesNotContain((await manager.GetFolderContent(api.GetRootFolder())), i => i.Name == folder.Name);
        }

        [Fact]
        public void A_server_address_typed_as_a_url_gives_its_host_port_user_and_folder()
        {
            // The password contains a colon and still comes back whole as "a:b"; the explicit port
            // is kept, and the trailing slash is trimmed from Path.
            var address = ServerAddress.Parse("sftp://bob:a:b@files.example.com:2222/home/bob/docs/");
            Assert.Equal(("sftp", "files.example.com", 2222), (address.Scheme, address.Host, address.Port));
            Assert.Equal(("bob", "a:b", "/home/bob/docs"), (address.Username, address.Password, address.Path));
            // A bracketed IPv6 host comes back without its brackets.
            Assert.Equal("::1", ServerAddress.Parse("ftp://[::1]/").Host);
            // Text with no scheme is expected to give null.
            Assert.Null(ServerAddress.Parse("files.example.com"));
        }

        [Fact]
        public async Task Sftp_logs_in_with_a_password_or_a_key_does_each_file_job_and_refuses_a_wrong_password()
        {
            var s = Servers;
            var account = new SFTP.Account { Host = "127.0.0.1", Port = int.Parse(s["DALMELIO_SFTP_PORT"]), Username = s["DALMELIO_TEST_USER"], Password = s["DALMELIO_TEST_PASS"] };
            var local = Setup(account);
            var api = (SFTP.Api)ApiProvider.GetApi(account);

            await api.TestConnection();
            await RoundTrip(local, account);
            // InfoVerb on a path that does not exist must throw CliException with exit code 3; the
            // path names the provider type and the account ID.
            var missing = await Assert.ThrowsAsync<DalmeLio.Cli.Misc.CliException>(() => new DalmeLio.Cli.Verbs.InfoVerb { Path = $"remote:sftp:{account.ID}/missing/x.txt" }.Execute());
            Assert.Equal(3, missing.ExitCode);

            // The same api instance is tested again after the account switches to a
            // passphrase-protected key file.
            account.AuthType = SFTP.Models.AuthType.Key;
            account.PrivateKeyFilePath = s["DALMELIO_SFTP_KEY_PROTECTED"];
            account.PrivateKeyFilePassphrase = s["DALMELIO_SFTP_KEY_PASSPHRASE"];
            await api.TestConnection();

            // A second account with the wrong password gets its own Setup, and its TestConnection
            // must throw.
            var wrong = new SFTP.Account { Host = "127.0.0.1", Port = account.Port, Username = account.Username, Password = "wrong" };
            Setup(wrong);
            await Assert.ThrowsAnyAsync<Exception>(() => ((SFTP.Api)ApiProvider.GetApi(wrong)).TestConnection());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Ftp_plain_and_explicit_tls_do_each_file_job(bool tls)
        {
            var s = Servers;
            var account = new FTP.Account
            {
                Host = "127.0.0.1", Port = int.Parse(s["DALMELIO_FTP_PORT"]), Username = s["DALMELIO_TEST_USER"], Password = s["DALMELIO_TEST_PASS"],
                SecurityMode = tls ? ComponentPro.Net.SecurityMode.Explicit : ComponentPro.Net.SecurityMode.None
            };
            var local = Setup(account);
            if (tls)
            {
                // The certificate the user accepted once (the prompt itself is a WPF dialog).
                var certificate = X509CertificateLoader.LoadCertificateFromFile(s["DALMELIO_FTP_CERT"]);
                // The certificate is stored under DataDir/Cert, named by its thumbprint; this
                // follows Setup, which sets the data folder it is read from.
                Directory.CreateDirectory(Path.Combine(AppInfoProvider.Instance.DataDir, "Cert"));
                File.WriteAllBytes(Path.Combine(AppInfoProvider.Instance.DataDir, "Cert", certificate.Thumbprint), certificate.RawData);
            }

            await ((FTP.Api)ApiProvider.GetApi(account)).TestConnection();
            await RoundTrip(local, account);

            // A folder of several files goes up and comes back intact (the transfer moves three at once).
            var localManager = local.GetConnectionManager();
            var manager = account.GetConnectionManager();
            var root = ApiProvider.GetApi(account).GetRootFolder();
            var source = ContainerFixture.TempFolder("many");
            // Six files, from f0.txt of 200,000 'a' characters up to f5.txt of 200,005 'f'
            // characters, so each differs in length and content.
            for (var i = 0; i < 6; i++)
                File.WriteAllText(Path.Combine(source, $"f{i}.txt"), new string((char)('a' + i), 200_000 + i));
            var up = new Transfer(new List<FileEntryBase> { localManager.GetItemByPath(source, true) }, root);
            await up.Start();
            // The uploaded folder keeps its local folder name at the remote root.
            var folder = (await manager.GetFolderContent(root)).Single(i => i.Name == Path.GetFileName(source));
            var back = ContainerFixture.TempFolder("many-back");
            var down = new Transfer(new List<FileEntryBase> { folder }, localManager.GetItemByPath(back, true));
            await down.Start();
            // No file failed in either direction, and the remote folder holds all six.
            Assert.Equal((0, 0, 6), (up.FailedFilesCount, down.FailedFilesCount, (await manager.GetFolderContent(folder)).Count));
            // Each local file must match its downloaded copy under the "many-back" folder, inside
            // a folder with the remote folder's name.
            foreach (var file in Directory.GetFiles(source))
                Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine(back, folder.Name, Path.GetFileName(file))));
            await manager.Remove(folder);
        }
        [Fact]
        public async Task OneDrive_signs_in_through_its_oauth_redirect_and_does_each_file_job()
        {
            // The server lives for the test and is disposed at its end; its URLs replace the
            // plug-in's endpoints before the account is made.
            using var server = new CloudStorageServer.CloudServer(ContainerFixture.TempFolder("cloud")).Start();
            OneDrive.Endpoints.GraphUrl = server.OneDriveApiUrl;
            OneDrive.Endpoints.LoginUrl = server.OneDriveLoginUrl;
            var account = new OneDrive.Account();
            var local = Setup(account);
            var auth = (IOAuthorization)ApiProvider.GetApi(account);

            await SignIn(auth);
            await RoundTrip(local, account);

        }

        /// <summary>The browser's part of an OAuth sign-in: the stand-in redirects back with a code.</summary>
        private static async Task SignIn(IOAuthorization auth)
        {
            // Redirects are not followed, so the Location header of the authorization response can
            // be read directly.
            using var http = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false });
            var redirect = (await http.GetAsync(await auth.GetAuthorizationUrl("s1"))).Headers.Location;
            // The code is taken from the query string of the redirect target, and the same "s1"
            // goes to both calls.
            var code = System.Web.HttpUtility.ParseQueryString(redirect.OriginalString.Split('?', 2)[1])["code"];
            await auth.ExchangeAuthToken(code, "s1");
        }

        [Fact]
        public async Task Box_Google_Drive_and_OpenDrive_sign_in_and_do_each_file_job()
        {
            using var server = new CloudStorageServer.CloudServer(ContainerFixture.TempFolder("cloud")).Start();
            (Box.Constants.AuthorizationEndpointUrl, Box.Constants.TokenEndpointUrl) = (server.BoxUrl + "/oauth2/authorize", server.BoxUrl + "/oauth2/token");
            (Box.Constants.BaseDataApiUrl, Box.Constants.UploadApiUrl) = (server.BoxUrl + "/2.0", server.BoxUrl + "/2.0");
            var box = new Box.Account();
            var local = Setup(box);
            await SignIn((IOAuthorization)ApiProvider.GetApi(box));
            await RoundTrip(local, box);

            (GoogleDrive.Endpoints.AuthUrl, GoogleDrive.Endpoints.TokenUrl) = (server.GoogleDriveUrl + "/o/oauth2/v2/auth", server.GoogleDriveUrl + "/token");
            (GoogleDrive.Endpoints.ApiUrl, GoogleDrive.Endpoints.UploadUrl) = (server.GoogleDriveUrl + "/drive/v3/", server.GoogleDriveUrl + "/upload/drive/v3/files");
            var drive = new GoogleDrive.Account();
            // Each Setup builds a new local account, so local is taken again for the next
            // provider.
            local = Setup(drive);
            await SignIn((IOAuthorization)ApiProvider.GetApi(drive));
            await RoundTrip(local, drive);

            // The command line's search prints a hit deeper in the folder by its own path, and
            // nothing from outside the folder.
            var tree = ContainerFixture.TempFolder("hit");
            Directory.CreateDirectory(Path.Combine(tree, "found", "src"));
            Directory.CreateDirectory(Path.Combine(tree, "elsewhere"));
            File.WriteAllText(Path.Combine(tree, "found", "src", "b.txt"), "hit");
            File.WriteAllText(Path.Combine(tree, "elsewhere", "b.txt"), "miss");
            var localManager = local.GetConnectionManager();
            // Both folders go to the Drive root, so the search has a b.txt inside "found" and one
            // outside it.
            await new Transfer(new List<FileEntryBase> { localManager.GetItemByPath(Path.Combine(tree, "found"), true), localManager.GetItemByPath(Path.Combine(tree, "elsewhere"), true) },
                ApiProvider.GetApi(drive).GetRootFolder()).Start();
            var output = new StringWriter();
            // Console output is captured for the verb and restored in finally, even if the verb
            // throws.
            var previous = Console.Out;
            Console.SetOut(output);
            try { await new DalmeLio.Cli.Verbs.SearchVerb { Path = $"remote:googledrive:{drive.ID}/found", Query = "b.txt" }.Execute(); }
            finally { Console.SetOut(previous); }
            Assert.Contains($"remote:googledrive:{drive.ID}/found/src/b.txt", output.ToString());
            // Exactly one output line names b.txt, which shows the copy under elsewhere is left
            // out.
            Assert.Single(output.ToString().Split('\n'), l => l.Contains("b.txt"));

            OpenDrive.Constants.ApiUrl = server.OpenDriveUrl;
            var openDrive = new OpenDrive.Account { Username = "user@example.com", Password = "password" };
            local = Setup(openDrive);
            // OpenDrive signs in with a user name and password through IPasswordAuthorization, not
            // through OAuth.
            await ((IPasswordAuthorization)ApiProvider.GetApi(openDrive)).TestConnection();
            await RoundTrip(local, openDrive);
        }

        [Fact]
        public async Task Koofr_refuses_a_wrong_password_and_with_the_right_one_does_each_file_job()
        {
            using var server = new CloudStorageServer.CloudServer(ContainerFixture.TempFolder("cloud")).Start();
            Koofr.Constants.API_URL = server.KoofrUrl;
            var wrong = new Koofr.Account { Username = "user@example.com", Password = "nope" };
            Setup(wrong);
            // The wrong password must make TestConnection throw before a separate account with the
            // right one is tried.
            await Assert.ThrowsAnyAsync<Exception>(() => ((IPasswordAuthorization)ApiProvider.GetApi(wrong)).TestConnection());

            var account = new Koofr.Account { Username = "user@example.com", Password = "password" };
            var local = Setup(account);
            await ((IPasswordAuthorization)ApiProvider.GetApi(account)).TestConnection();
            await RoundTrip(local, account);
        }
    }
}
