/*
 * Stores log entries in the GLog table through a new LogContext per operation; reads return the
 * oldest entries first in batches of up to 100, and writes run through DoAction so failures are
 * discarded.
 */
using Melrinix.GLog.Data;
using Melrinix.GLog.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Melrinix.GLog.Repositories
{
    public class DbGLogRepository : BaseGLogRepository
    {
        public DbGLogRepository(IMessageDetails messageDetails) : base(messageDetails) { }
        static readonly int limit = 100;

        public override IGLog[] GetByLimit()
        {
            try
            {
                using var gLogContext = new LogContext();
                // Ordering by HappenedAt makes Upload send the oldest entries first.
                var gLogs = gLogContext.GLog.OrderBy(c => c.HappenedAt).Take(limit).ToList();

                return gLogs.Cast<IGLog>().ToArray();
            }
            catch (Exception)
            {
                // A failed query returns null rather than an empty array.
                return null;
            }
        }

        public override void Insert(IGLog gLog)
        {
            DoAction(() =>
            {
                using var gLogContext = new LogContext();
                // The cast needs the concrete Models.GLog; any other IGLog throws inside DoAction
                // and nothing is saved.
                gLogContext.GLog.Add((Models.GLog)gLog);
                gLogContext.SaveChanges();
            });
        }

        public override void InsertBulk(IEnumerable<IGLog> gLogs)
        {
            DoAction(() =>
            {
                var glogsToAdd = gLogs.Cast<Models.GLog>().ToList();

                using var gLogContext = new LogContext();

                gLogContext.GLog.AddRange(glogsToAdd);
                gLogContext.SaveChanges();
            });
        }

        public override void Delete(long[] ids)
        {
            DoAction(() =>
            {
                using var gLogContext = new LogContext();
                // Waiting here lets the next read in Upload see that the rows are gone.
                gLogContext.Database.ExecuteSqlRaw("delete from Glog where Id in (" + string.Join(",", ids) + ")");
            }).Wait();
        }
    }
}
