/*
 * xUnit tests that run each GLogService operation against both stores, picked by the strings "db"
 * and "text" through one helper. The constructor resets shared state before every test by
 * migrating the database, emptying the GLog table and deleting Glog.txt. Writes complete in the
 * background, so assertions read through WaitFor, and each entry's text is taken from the
 * MessageDto JSON stored in its Message. Upload tests start the LogServer process and set the
 * static upload address and ping host. They then compare the numbered logs the server printed with
 * those left in the store.
 */
using Melrinix.GLog.Data;
using Melrinix.GLog.Models;
using Melrinix.GLog.Repositories;
using Melrinix.GLog.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static Melrinix.GLog.Utilities.Enums;

// The repositories use fixed files in the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melrinix.GLog.Tests
{
    /// <summary>
    /// Every value differs from the example host's, so each assertion can tell which field it
    /// found.
    /// </summary>
    public class HostDetails : IMessageDetails
    {
        public string GetDescriminator() => "TestHost";
        public string GetSource() => "Tests";
        public string GetVersion() => "2.0";
        public string GetCompanyName() => "Acme";
        public string GetLoggedUser() => "tester";
        public string GetBusinessId() => "7";
        public bool GetIsMain() => false;
    }

    public class GLogServiceTests
    {
        private static readonly HostDetails Details = new HostDetails();

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public GLogServiceTests()
        {
            using var context = new LogContext();
            context.Database.Migrate();
            context.Database.ExecuteSqlRaw("delete from GLog");
            File.Delete("Glog.txt");
        }

        /// <summary>
        /// Any string other than "db" selects the text-file repository.
        /// </summary>
        private static GLogService Service(string store)
        {
            return new GLogService(store == "db" ? new DbGLogRepository(Details) : new TextFileRepository(Details));
        }

        // Writes are fire-and-forget: poll, bounded, until the store holds the expected count.
        private static IGLog[] WaitFor(GLogService service, int count)
        {
            // Stops on an exact count, and the assertion fails on too many as well as too few; the
            // wait is capped at 500 rounds of 20 ms, about ten seconds.
            var logs = service.GetByLimit();
            for (var i = 0; i < 500 && logs.Length != count; i++)
            {
                Thread.Sleep(20);
                logs = service.GetByLimit();
            }
            Assert.Equal(count, logs.Length);
            return logs;
        }

        private static string Text(IGLog log)
        {
            return JsonConvert.DeserializeObject<Models.GLog.MessageDto>(log.Message).Message;
        }

        /// <summary>
        /// Names are zero-padded to three digits and timestamps are one second apart, so sorting by
        /// name matches sorting by time. For example, Numbered(3) gives log 000 at start, log 001
        /// at start+1s and log 002 at start+2s.
        /// </summary>
        private static Models.GLog[] Numbered(int count)
        {
            var start = DateTimeOffset.UtcNow;
            return Enumerable.Range(0, count)
                .Select(i => new Models.GLog(LogLevel.Debug, $"log {i:000}", Details) { HappenedAt = start.AddSeconds(i) })
                .ToArray();
        }

        [Theory, InlineData("db"), InlineData("text")]
        public void Insert_StoresOneEntry_ThatGetByLimitReadsBack(string store)
        {
            var service = Service(store);
            var gLog = new Models.GLog(LogLevel.Fatal, "disk failed", Details);
            service.Insert(gLog);

            var stored = WaitFor(service, 1)[0];
            Assert.Equal((LogLevel.Fatal, gLog.Source, gLog.Message, "TestHost"), (stored.Level, stored.Source, stored.Message, stored.Descriminator));
            // The timestamp must come back from the store unchanged.
            Assert.Equal(gLog.HappenedAt, stored.HappenedAt);
        }

        [Theory, InlineData("db"), InlineData("text")]
        public void InsertBulk_StoresEveryEntry(string store)
        {
            var service = Service(store);
            service.InsertBulk(Numbered(3));

            // Sorted before comparing, because the test does not rely on the order the store
            // returns.
            Assert.Equal(new[] { "log 000", "log 001", "log 002" }, WaitFor(service, 3).Select(Text).OrderBy(t => t));
        }

        [Theory, InlineData("db"), InlineData("text")]
        public void InserMelrinixError_LogsErrorWithAtMostThreeExceptions(string store)
        {
            var service = Service(store);
            // A chain of four exceptions; the message should keep the outer three and drop the
            // innermost one.
            service.InserMelrinixError(new Exception("first", new Exception("second", new Exception("third", new Exception("fourth")))));

            var stored = WaitFor(service, 1)[0];
            Assert.Equal(LogLevel.Error, stored.Level);
            // Counts lines that start with "Exception: ", one per kept exception.
            Assert.Equal(3, Regex.Matches(Text(stored), "^Exception: ", RegexOptions.Multiline).Count);
            Assert.Contains("Exception: third", Text(stored));
            Assert.DoesNotContain("fourth", Text(stored));
        }

        [Theory, InlineData("db"), InlineData("text")]
        public void FormOpennedAndClosed_LogInfoWithHostDetails(string store)
        {
            var service = Service(store);
            service.InsertFormOpenned("Invoices");
            service.InsertFormClosed("Invoices");

            var logs = WaitFor(service, 2);
            // Ordinal sorting puts "Form Closed" before "Form Openned".
            Assert.Equal(new[] { "Form Closed : Invoices", "Form Openned : Invoices" }, logs.Select(Text).OrderBy(t => t));
            foreach (var log in logs)
            {
                var details = JsonConvert.DeserializeObject<Models.GLog.MessageDto>(log.Message);
                // Source joins GetSource and GetVersion with a bar: "Tests" and "2.0" give
                // "Tests|2.0".
                Assert.Equal((LogLevel.Info, "TestHost", "Tests|2.0"), (log.Level, log.Descriminator, log.Source));
                Assert.Equal(("2.0", "Acme", "tester", "7", false, Environment.MachineName),
                    (details.Version, details.CompanyName, details.LoggedUser, details.BusinessId, details.IsMain, details.MachineName));
            }
        }

        [Theory, InlineData("db"), InlineData("text")]
        public void InsertInfoMessages_LogsAtWarnLevel(string store)
        {
            var service = Service(store);
            service.InsertInfoMessages("Backup", "took 12 seconds");

            var stored = WaitFor(service, 1)[0];
            // InsertInfoMessages stores at Warn level, with the text "Info Message : " followed by
            // the title, " : " and the body.
            Assert.Equal((LogLevel.Warn, "Info Message : Backup : took 12 seconds"), (stored.Level, Text(stored)));
        }

        [Theory, InlineData("db"), InlineData("text")]
        public void LoginLog_StoresUsersScreenAndDongles(string store)
        {
            var service = Service(store);
            // The arguments are users, screen width, screen height and dongles; each becomes its
            // own Info entry.
            service.LoginLog(4, 1280, 720, 2);

            var logs = WaitFor(service, 3);
            Assert.All(logs, l => Assert.Equal(LogLevel.Info, l.Level));
            Assert.Equal(new[] { "Dongles Number : 2", "Screen WorkingArea : Width :1280 --- Height : 720", "Users Count : 4" },
                logs.Select(Text).OrderBy(t => t));
        }

        [Theory, InlineData("db"), InlineData("text")]
        public void Delete_RemovesOnlyTheGivenIds(string store)
        {
            var service = Service(store);
            var gLogs = Numbered(3);
            // The database assigns ids on insert. The text file keeps whatever ids it is given, so
            // distinct ids are set here to let Delete pick out one entry.
            if (store == "text")
            {
                // The database numbers its logs; in the file they keep the ids they were given.
                gLogs[0].Id = 1;
                gLogs[1].Id = 2;
                gLogs[2].Id = 3;
            }
            service.InsertBulk(gLogs);
            var logs = WaitFor(service, 3);

            service.Delete(new[] { logs[1].Id });

            // The remaining ids must keep their original order, with only the deleted one missing.
            Assert.Equal(logs.Where(l => l.Id != logs[1].Id).Select(l => l.Id), service.GetByLimit().Select(l => l.Id));
        }

        [Fact]
        public void GetByLimit_OnDatabase_ReturnsOldestFirstAndAtMostHundred()
        {
            var service = Service("db");
            // Inserting 101 logs newest first and reading log 000 to log 099 shows that the
            // database sorts by HappenedAt ascending and returns at most 100, leaving log 100 out.
            service.InsertBulk(Numbered(101).Reverse());

            Assert.Equal(Enumerable.Range(0, 100).Select(i => $"log {i:000}"), WaitFor(service, 100).Select(Text));
        }

        [Fact]
        public void GetByLimit_OnTextFile_SkipsEntriesThatAreNotJson_AndStripsOldTypeName()
        {
            var gLog = new Models.GLog(LogLevel.Info, "kept entry", Details) { Descriminator = "Sales.Model.GeneralLog.GLogHost" };
            // Entries in the file are preceded by the separator. The first entry is not JSON and
            // must be skipped; the second carries a long type name as its Descriminator, which
            // must read back as "Host".
            File.WriteAllText("Glog.txt", "|---Separator---|not json\n|---Separator---|" + JsonConvert.SerializeObject(gLog));

            var stored = Service("text").GetByLimit().Single();
            Assert.Equal(("Host", "kept entry"), (stored.Descriminator, Text(stored)));
        }

        [Fact]
        public void Migrate_CreatesGLogTableWithItsSixColumns()
        {
            // Deleting the file first makes the migration start from an empty database.
            File.Delete("MigrateTest.db");
            using var context = new LogContext("MigrateTest");
            context.Database.Migrate();

            Assert.Equal(new[] { "20211212110142_Init1" }, context.Database.GetAppliedMigrations());
            var columns = context.Database.SqlQueryRaw<string>("select name as Value from pragma_table_info('GLog')").ToList();
            Assert.Equal(new[] { "Id", "Descriminator", "Source", "HappenedAt", "Level", "Message" }, columns);
        }

        // Starts the log server stand-in on a free loopback port; the lines it prints are collected in received.
        private static Process StartLogServer(out string prefix, List<string> received)
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so the server can bind
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var server = Process.Start(new ProcessStartInfo("dotnet", $"LogServer.dll {prefix}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true
            });
            // Blocks until the server prints its first line, so no upload starts before it is
            // listening.
            Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
            // Drains the rest of the server's output in the background; the lock pairs with the
            // one in Sent.
            Task.Run(() =>
            {
                for (var line = server.StandardOutput.ReadLine(); line != null; line = server.StandardOutput.ReadLine())
                {
                    lock (received)
                    {
                        received.Add(line);
                    }
                }
            });
            BaseGLogRepository.UploadAddress = prefix + "api/v1/logs";
            BaseGLogRepository.PingHost = "127.0.0.1";
            return server;
        }

        /// <summary>
        /// Waits up to 100 rounds of 20 ms for count lines, then keeps only the "log NNN" part of
        /// each; a line without one yields an empty string.
        /// </summary>
        private static string[] Sent(List<string> received, int count)
        {
            for (var i = 0; i < 100 && received.Count < count; i++)
            {
                Thread.Sleep(20);
            }
            lock (received)
            {
                return received.Select(line => Regex.Match(line, "log \\d{3}").Value).ToArray();
            }
        }

        /// <summary>
        /// The database sends the oldest 100 and keeps log 100 to log 129, while the text file
        /// sends all 130 and keeps none.
        /// </summary>
        [Theory, InlineData("db", 100), InlineData("text", 130)]
        public async Task Upload_SendsOldestBatchOnce_AndDeletesWhatWasSent(string store, int sent)
        {
            var service = Service(store);
            service.InsertBulk(Numbered(130));
            // The database holds 130 rows, but GetByLimit returns at most 100 of them.
            WaitFor(service, store == "db" ? 100 : 130);
            var received = new List<string>();
            using var server = StartLogServer(out _, received);
            try
            {
                await service.Upload();

                // Sorted because the order in which the server receives logs is not relied on.
                Assert.Equal(Enumerable.Range(0, sent).Select(i => $"log {i:000}"), Sent(received, sent).OrderBy(t => t));
                Assert.Equal(Enumerable.Range(sent, 130 - sent).Select(i => $"log {i:000}"), service.GetByLimit().Select(Text));
            }
            finally
            {
                // Killing in finally stops the server process even when an assertion fails.
                server.Kill();
            }
        }

        /// <summary>
        /// Two ways to fail: a path the server answers with 404, or a ping host under the reserved
        /// .invalid domain, which does not resolve.
        /// </summary>
        [Theory, InlineData("api/v1/wrong", "127.0.0.1"), InlineData("api/v1/logs", "log-server.invalid")]
        public async Task Upload_KeepsLogs_WhenServerAnswersErrorOrPingFails(string path, string pingHost)
        {
            // 60 pending logs: 50 or more, so Upload would fetch another batch; a failed post must still end it.
            var service = Service("db");
            service.InsertBulk(Numbered(60));
            WaitFor(service, 60);
            var received = new List<string>();
            using var server = StartLogServer(out var prefix, received);
            try
            {
                // Replaces the address and ping host that StartLogServer set.
                BaseGLogRepository.UploadAddress = prefix + path;
                BaseGLogRepository.PingHost = pingHost;
                // The time limit turns an upload that keeps retrying into a test failure instead
                // of a hang.
                await service.Upload().WaitAsync(TimeSpan.FromSeconds(30));

                // Waits about two seconds for any printed line, then expects none, with all 60
                // logs still stored.
                Assert.Empty(Sent(received, 1));
                Assert.Equal(60, service.GetByLimit().Length);
            }
            finally
            {
                server.Kill();
            }
        }
    }
}
