/*
 * Runs one scenario against the database repository and then the text-file repository, each
 * wrapped in a GLogService. For each store it writes seven entries, polls until they can be read,
 * prints them, deletes the first two returned and prints what is left. Given an upload address as
 * the first argument, it also uploads the remainder. The database is migrated once up front so the
 * database repository finds its table.
 */
using Melrinix.GLog.Data;
using Melrinix.GLog.Models;
using Melrinix.GLog.Repositories;
using Melrinix.GLog.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;

namespace Melrinix.GLog.Example
{
    /// <summary>
    /// Fixed host identity given to both repositories; the tests show these values come back in
    /// each entry's Descriminator, in its Source as source|version, and inside the JSON message.
    /// </summary>
    public class HostDetails : IMessageDetails
    {
        public string GetDescriminator() => "Example";
        public string GetSource() => "Melrinix.GLog.Example";
        public string GetVersion() => "1.0.0";
        public string GetCompanyName() => "Melrinix";
        public string GetLoggedUser() => "admin";
        public string GetBusinessId() => "42";
        public bool GetIsMain() => true;
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var details = new HostDetails();
            new LogContext().Database.Migrate();

            foreach (var service in new[] { new GLogService(new DbGLogRepository(details)), new GLogService(new TextFileRepository(details)) })
            {
                var before = service.GetByLimit().Length;
                service.InsertFormOpenned("MainForm");
                service.InsertFormClosed("MainForm");
                service.InsertInfoMessages("Startup", "example started");
                service.InserMelrinixError(new InvalidOperationException("outer failure", new ArgumentException("inner cause")));
                // The tests show LoginLog writes three entries, so with the two form entries, the
                // info message and the error the count rises by seven.
                service.LoginLog(3, 1920, 1080, 1);

                // Writes run in the background: wait for the seven entries before reading.
                for (var i = 0; i < 100 && service.GetByLimit().Length < before + 7; i++)
                {
                    Thread.Sleep(50);
                }

                var logs = service.GetByLimit();
                foreach (var log in logs)
                {
                    Console.WriteLine($"{log.Id} {log.Level} {log.HappenedAt:O} {log.Source} {log.Message}");
                }

                service.Delete(logs.Take(2).Select(l => l.Id).ToArray());
                Console.WriteLine($"Left after deleting two: {service.GetByLimit().Length}");

                // With the log server's upload address as argument, upload what is left.
                if (args.Length > 0)
                {
                    // These are static, so they stay set for the text-file repository on the next
                    // pass as well.
                    BaseGLogRepository.UploadAddress = args[0];
                    BaseGLogRepository.PingHost = "127.0.0.1";
                    service.Upload().Wait();
                    Console.WriteLine($"Left after Upload: {service.GetByLimit().Length}");
                }
            }
        }
    }
}
