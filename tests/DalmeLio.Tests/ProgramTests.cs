using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using CommandLine;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Models;
using DalmeLio.Models.CommandLineVerbs;
using DalmeLio.Requests.Services;
using RalroRel;
using Xunit;
using HttpServer = RalroRel.HttpServer.HttpServer;

namespace DalmeLio.Tests
{
    /// <summary>
    /// The program's own parts that run without WPF: its storage with a request service, its
    /// launch verbs, its local HTTP routes. The program is brought up as the CLI brings it up.
    /// </summary>
    [Collection("Container")]
    public class ProgramTests
    {
        [Fact]
        public async Task A_request_service_stores_notes_in_the_programs_LiteDB_and_reads_them_back()
        {
            CliTests.Boot();
            var notes = ContainerService.GetContainer().Resolve<INotesRequestsService>();

            // Create returns the stored note with its Id, which the later calls use; Single fails
            // if that Id appears zero times or more than once.
            var note = await notes.Create("groceries", "home");
            await notes.Rename(note.Id, "shopping", "home");
            await notes.Update(note.Id, "milk");
            var stored = (await notes.GetAll()).Single(n => n.Id == note.Id);
            // Comparing tuples checks the renamed name and the updated content in one assertion.
            Assert.Equal(("shopping", "milk"), (stored.Name, stored.Content));

            await notes.Delete(note.Id);
            Assert.DoesNotContain(await notes.GetAll(), n => n.Id == note.Id);
        }

        /// <summary>
        /// The verb types offered to the command-line parser; a verb can only be picked if its type
        /// is listed here.
        /// </summary>
        private static readonly Type[] LaunchVerbs =
        {
            typeof(BrowseVerb), typeof(UploadVerb), typeof(DownloadVerb), typeof(ShareVerb), typeof(ScreenshotVerb),
            typeof(ScreenRecordVerb), typeof(NotesVerb), typeof(KillVerb)
        };

        [Theory]
        // The command lines of the Explorer menu (004), the recorder (024) and the defaults.
        [InlineData(new[] { "browse", @"C:\dir" }, typeof(BrowseVerb), "LaunchHandler")]
        [InlineData(new[] { "--create-document", @"C:\dir" }, typeof(BrowseVerb), "LaunchHandler")]
        [InlineData(new[] { "upload", "--files", @"C:\a.txt" }, typeof(UploadVerb), "UploadLaunchHandler")]
        [InlineData(new[] { "download", @"C:\dir" }, typeof(DownloadVerb), "DownloadCommandHandler")]
        [InlineData(new[] { "share", "--files-list", @"C:\list.txt" }, typeof(ShareVerb), "ShareVerbHandler")]
        [InlineData(new[] { "screen-record", @"C:\video.mp4" }, typeof(ScreenRecordVerb), "ScreenRecordHandler")]
        [InlineData(new[] { "kill" }, typeof(KillVerb), "KillLaunchHandler")]
        public void Each_launch_command_line_picks_its_verb_and_handler(string[] args, Type verbType, string handler)
        {
            // HelpWriter = null keeps the parser from printing help or errors; a failed parse maps
            // to null, which Assert.IsType then rejects. The handler is checked by type name only.
            var verb = new Parser(s => s.HelpWriter = null).ParseArguments(args, LaunchVerbs).MapResult(v => (LaunchVerb)v, e => null);
            Assert.IsType(verbType, verb);
            Assert.Equal(handler, LaunchDispatcher.CreateHandler(verb).GetType().Name);
        }

        [Fact]
        public async Task The_window_route_answers_and_the_tool_server_refuses_a_request_without_its_token()
        {
            CliTests.Boot();
            // Handlers are added to the static server before Start. The tool controller is created
            // by reflection from its full type name, with non-public constructors allowed.
            HttpServer.AddHandler(new WindowHttpController());
            HttpServer.AddHandler((RalroRel.HttpServer.IHttpController)Activator.CreateInstance(
                typeof(WindowHttpController).Assembly.GetType("DalmeLio.Services.HttpHandlers.McpHttpController"), true));
            HttpServer.Start();

            using (var ping = new HttpClient(HttpServer.Url + "/default/ping"))
            {
                await ping.GetResponseAsync(true);
                // The ping route answers with this fixed text.
                Assert.Equal("Object sent successfully", ping.ResponseText);
            }
            using (var status = new HttpClient(HttpServer.Url + "/McpHttpController/status"))
            {
                // No token is sent, so the tool server's status route must answer with a refusal
                // that contains "unauthorized".
                await status.GetResponseAsync(true);
                Assert.Contains("unauthorized", status.ResponseText);
            }

            // The discovery file the program writes leads the AI client's stdio proxy to the tool server.
            ContainerService.GetContainer().Resolve<DalmeLio.Core.Base.ISettingsService>().GetSettings<SettingsMcp>().Enabled = true;
            // McpBridgeHost and McpEnvironment are looked up by simple name in the program's
            // assembly and called as static parameterless methods; the tool setting is enabled
            // before the discovery file is published.
            var exe = typeof(WindowHttpController).Assembly;
            exe.GetType("McpBridgeHost").GetMethod("PublishDiscoveryFile").Invoke(null, null);
            var output = new System.IO.StringWriter();
            // The proxy reads one JSON-RPC ping line from the string reader and writes its reply
            // to the string writer; the await returns once the input is used up.
            await Mcp.Bridge.McpStdioProxy.Run(new Mcp.Bridge.McpStdioProxy.ProxyOptions
                {
                    DataDir = (string)exe.GetType("McpEnvironment").GetMethod("GetDataDirectory").Invoke(null, null),
                    ServerName = "DalmeLio"
                },
                new System.IO.StringReader("{\"jsonrpc\":\"2.0\",\"id\":7,\"method\":\"ping\"}\n"), output);
            // Parse needs the output to be a single JSON object; the reply must echo id 7 and
            // carry a result rather than an error.
            var reply = Newtonsoft.Json.Linq.JObject.Parse(output.ToString());
            Assert.Equal(7, (int)reply["id"]);
            Assert.NotNull(reply["result"]);
        }
        [Fact]
        public async Task Against_the_refusing_licence_server_the_trial_is_marked_used_a_key_is_refused_and_the_plan_stays_free()
        {
            CliTests.Boot();
            // The using declaration stops the refusing server when the test ends.
            using var server = new LicenseServer.RefusingLicenseServer().Start();
            ServiceEndpoints.BaseUrl = server.Url;
            var licensing = ContainerService.GetContainer().Resolve<DalmeLio.Core.Services.ILicensingService>();
            var settings = ContainerService.GetContainer().Resolve<DalmeLio.Core.Base.ISettingsService>().GetSettings<SettingsLicense>();
            // The pending flag is set so TryAutoStartTrial makes its attempt. After the refusal
            // the flag is cleared, the trial counts as used, activation throws (any exception
            // type), and the tier stays Free.
            settings.TrialAutoStartPending = true;

            await licensing.TryAutoStartTrial();
            Assert.False(settings.TrialAutoStartPending);
            Assert.True(licensing.IsTrialUsed());
            await Assert.ThrowsAnyAsync<Exception>(() => licensing.Activate("KEY-1234"));
            Assert.Equal(DalmeLio.Models.License.LicenseTier.Free, licensing.GetTier());
        }
        /// <summary>A local HTTP listener that keeps each request's path and body.</summary>
        private static (System.Net.HttpListener, string, System.Collections.Concurrent.ConcurrentQueue<(string Path, string Body)>) Listen()
        {
            var received = new System.Collections.Concurrent.ConcurrentQueue<(string Path, string Body)>();
            var listener = new System.Net.HttpListener();
            var url = "http://127.0.0.1:" + new System.Random().Next(20000, 40000);
            listener.Prefixes.Add(url + "/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                // Serves until the listener stops; the task is discarded, so nothing awaits it.
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                        received.Enqueue((context.Request.Url.AbsolutePath, await reader.ReadToEndAsync()));
                    // Closing sends the default 200 response, which completes the caller's
                    // request.
                    context.Response.Close();
                }
            });
            return (listener, url, received);
        }
        [Fact]
        public async Task A_bug_report_is_posted_to_the_service_with_its_description_and_address()
        {
            CliTests.Boot();
            var (listener, url, received) = Listen();
            // The shared base URL is saved and restored in finally, so later tests see the
            // original endpoint even if an assertion fails.
            var previous = ServiceEndpoints.BaseUrl;
            try
            {
                ServiceEndpoints.BaseUrl = url;
                await ContainerService.GetContainer().Resolve<DalmeLio.Core.Services.IErrorReportService>()
                    .SendBugReport("the tree is empty", false, "me@example.invalid");
                // Exactly one request may reach /error-report, and its body must be JSON whose
                // Text and Email fields carry the description and the address given.
                var report = Newtonsoft.Json.Linq.JObject.Parse(Assert.Single(received, r => r.Path == "/error-report").Body);
                Assert.Equal(("the tree is empty", "me@example.invalid"), ((string)report["Text"], (string)report["Email"]));
            }
            finally
            {
                ServiceEndpoints.BaseUrl = previous;
                listener.Stop();
            }
        }
        [Fact]
        public async Task Telegram_messages_and_webhooks_reach_the_addresses_the_settings_give()
        {
            CliTests.Boot();
            var (listener, url, received) = Listen();
            try
            {
                // Telegram calls go to the listener, not the public API host.
                DalmeLio.Requests.Handlers.Notifications.TelegramEndpoint.BaseUrl = url;
                var telegram = ContainerService.GetContainer().Resolve<DalmeLio.Core.Base.ISettingsService>().GetSettings<DalmeLio.Core.Models.Settings.SettingsTelegram>();
                telegram.ApiKey = "123:abc";
                telegram.UserId = "42";
                var notifications = ContainerService.GetContainer().Resolve<INotificationRequestService>();

                await notifications.SendTelegramMessage("backup done");
                // The {job} placeholder in the webhook URL is filled from the dictionary, and the
                // same dictionary is sent as the JSON body.
                await notifications.CallWebhook(new DalmeLio.Core.Misc.WebhookEntry { Url = url + "/hook/{job}", Method = "post" },
                    new System.Collections.Generic.Dictionary<string, string> { ["job"] = "nightly" });

                // The API key becomes part of the path and the message is form-encoded, so the
                // space in "backup done" arrives as '+'. The order of the two requests is not
                // checked.
                Assert.Contains(received, r => r.Path == "/bot123:abc/sendMessage" && r.Body.Contains("chat_id=42") && r.Body.Contains("text=backup+done"));
                Assert.Contains(received, r => r.Path == "/hook/nightly" && r.Body == "{\"job\":\"nightly\"}");
            }
            finally
            {
                listener.Stop();
            }
        }
        [Fact]
        public async Task The_test_mail_goes_through_the_SMTP_server_the_settings_give()
        {
            CliTests.Boot();
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint and
            // handed to the mail settings.
            var smtp = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            smtp.Start();
            var mail = Task.Run(async () =>
            {
                // A minimal SMTP server: one session, every command accepted, the message kept.
                using var client = await smtp.AcceptTcpClientAsync();
                using var reader = new System.IO.StreamReader(client.GetStream());
                using var writer = new System.IO.StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                var session = new System.Text.StringBuilder();
                await writer.WriteLineAsync("220 localhost");
                // Every command gets 250, except DATA, which gets 354 and then collects the
                // message up to the lone "." line, and QUIT, which gets 221 and ends the session.
                // The 250 sent after DATA acknowledges the end of the message.
                for (string line; (line = await reader.ReadLineAsync()) != null;)
                {
                    session.AppendLine(line);
                    if (line == "DATA")
                    {
                        await writer.WriteLineAsync("354 go on");
                        while ((line = await reader.ReadLineAsync()) != ".")
                            session.AppendLine(line);
                    }
                    await writer.WriteLineAsync(line.StartsWith("QUIT") ? "221 bye" : "250 OK");
                    if (line.StartsWith("QUIT")) break;
                }
                return session.ToString();
            });
            try
            {
                var email = ContainerService.GetContainer().Resolve<DalmeLio.Core.Base.ISettingsService>().GetSettings<DalmeLio.Core.Models.Settings.SettingsEmail>();
                email.Host = "127.0.0.1";
                email.Port = ((System.Net.IPEndPoint)smtp.LocalEndpoint).Port;
                // SSL is off so the session arrives as plain text lines the loop can read.
                email.EnableSsl = false;
                email.SenderEmail = "backup@example.invalid";
                var notifications = ContainerService.GetContainer().Resolve<INotificationRequestService>();

                // The address is passed with surrounding spaces, and the trimmed form must be
                // returned and used as the recipient.
                Assert.Equal("me@example.invalid", await notifications.SendTestEmailNotification(" me@example.invalid "));
                // The session text is returned only after QUIT, so awaiting it here gives the
                // whole conversation.
                var session = await mail;
                Assert.Contains("RCPT TO:<me@example.invalid>", session);
                Assert.Contains("MAIL FROM:<backup@example.invalid>", session);
                Assert.Contains("Subject: " + ServiceEndpoints.BrandName + " test email", session);
            }
            finally
            {
                smtp.Stop();
            }
        }
        [Fact]
        public async Task Data_written_in_this_run_is_exported_and_an_import_brings_it_to_another_data_folder()
        {
            CliTests.Boot();
            var note = await ContainerService.GetContainer().Resolve<INotesRequestsService>().Create("exported", "home");
            SettingsProvider.Instance.GetSettings<SettingsCommon>().Skin = "Exported";

            var exported = System.IO.Path.Combine(ContainerFixture.TempFolder("export"), "Dalmelio.db");
            // Checkpoint moves LiteDB's log into the data file, so the copied file holds the note
            // and setting written just above.
            DatabaseProvider.Service.GetDatabase().Checkpoint();                           // what the export does
            System.IO.File.Copy(AppInfoProvider.Instance.UserDatabasePath, exported, true);
            var info = new AppVaultTests.TestAppInfo();
            // A file with the .update suffix next to another data folder's database is what the
            // storage service picks up when it opens that folder.
            System.IO.File.Copy(exported, info.UserDatabasePath + ".update");              // what the import does

            // Opening the second folder's storage applies the update; afterwards the note, the
            // skin setting from the "settings" collection keyed by type name, and the removal of
            // the .update file are all checked.
            var imported = new DalmeLio.Services.Implementation.Storage.LiteDbStorageService(info).GetDatabase();
            Assert.Equal("exported", imported.GetCollection<DalmeLio.Models.Notes.NoteItem>().FindById(note.Id)?.Name);
            Assert.Equal("Exported", ((SettingsCommon)imported.GetCollection<SettingsBase>("settings").FindById(nameof(SettingsCommon))).Skin);
            Assert.False(System.IO.File.Exists(info.UserDatabasePath + ".update"));
        }
        [Fact]
        public async Task A_folder_made_or_copied_through_the_programs_connection_manager_keeps_its_path()
        {
            CliTests.Boot();
            var root = ContainerFixture.TempFolder("mkdir");
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "a.txt"), "alpha");
            AccountsProvider.Instance.LocalAccount.RemoveCachedConnectionManager();   // another test's local account has the same id
            var local = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
            // Paths from this manager are joined with '/', so children are expected at root +
            // "/sub" even on Windows.
            var folder = local.GetItemByPath(root, true);

            var created = await local.CreateDirectory("sub", folder);
            Assert.Equal(root + "/sub", created.FullName);
            var copy = await local.Copy((await local.GetFolderContent(folder)).Single(f => f.Name == "a.txt"), created, null);
            Assert.Equal(root + "/sub/a.txt", copy.FullName);

            // A removed entry leaves the listing the browser shows (the cache tells it).
            var removed = new System.Collections.Concurrent.ConcurrentBag<string>();
            await ContainerService.GetContainer().Resolve<DalmeLio.Core.Services.ITriggerService>()
                .Subscribe<DalmeLio.Core.Models.Notifications.Cache.ItemRemovedNotification>(removed, n => removed.Add(n.Item.FullName));
            // The new folder is listed once before the removal, so its entry is already known to
            // the cache that sends the removed notification.
            await local.GetFolderContent(created);
            await local.Remove((await local.GetFolderContent(created)).Single());
            // The notification arrives asynchronously, so the test polls for up to 50 × 50 ms, 2.5
            // seconds in all.
            for (var i = 0; i < 50 && !removed.Contains(root + "/sub/a.txt"); i++)
                await Task.Delay(50);
            Assert.Contains(root + "/sub/a.txt", removed);
        }
        /// <summary>
        /// The lower OrderPriority value runs first: 20 before 100, and a request without the
        /// attribute runs after both.
        /// </summary>
        [OrderPriority(100)] public class LateStep : MediatR.IRequest { }
        [OrderPriority(20)] public class EarlyStep : MediatR.IRequest { }
        public class UnmarkedStep : MediatR.IRequest { }

        public class StepHandlers : MediatR.IRequestHandler<LateStep>, MediatR.IRequestHandler<EarlyStep>, MediatR.IRequestHandler<UnmarkedStep>
        {
            /// <summary>
            /// Static and shared by all three handlers; the test clears it before use.
            /// </summary>
            public static readonly System.Collections.Generic.List<string> Ran = new System.Collections.Generic.List<string>();
            public Task<MediatR.Unit> Handle(LateStep request, System.Threading.CancellationToken token) { Ran.Add("late"); return MediatR.Unit.Task; }
            public Task<MediatR.Unit> Handle(EarlyStep request, System.Threading.CancellationToken token) { Ran.Add("early"); return MediatR.Unit.Task; }
            public Task<MediatR.Unit> Handle(UnmarkedStep request, System.Threading.CancellationToken token) { Ran.Add("unmarked"); return MediatR.Unit.Task; }
        }

        [Fact]
        public async Task Start_up_requests_run_in_priority_order_unmarked_ones_last()
        {
            CliTests.Boot();
            StepHandlers.Ran.Clear();
            // The types are passed unmarked, late, early, yet the expected run order is early,
            // late, unmarked, so the order must come from the attributes and not from the argument
            // order.
            await ContainerService.GetContainer().Resolve<DalmeLio.Core.Services.IModulesLifetimeService>()
                .InitializeServices(typeof(UnmarkedStep), typeof(LateStep), typeof(EarlyStep));
            Assert.Equal(new[] { "early", "late", "unmarked" }, StepHandlers.Ran);
        }
        [Fact]
        public void A_changed_setting_is_written_at_once_and_read_back_by_the_next_start()
        {
            CliTests.Boot();
            var settings = SettingsProvider.Instance.GetSettings<SettingsCommon>();
            settings.Skin = "Dark";
            // Toggling AutoStart makes the stored value differ from its earlier state, so reading
            // it back proves a write rather than a default.
            settings.AutoStart = !settings.AutoStart;

            // A fresh SettingsService reads the values from storage as the next start would,
            // without calling any save method.
            var reread = new DalmeLio.Services.Implementation.SettingsService().GetSettings<SettingsCommon>();
            Assert.Equal(("Dark", settings.AutoStart), (reread.Skin, reread.AutoStart));
        }
    }
}
