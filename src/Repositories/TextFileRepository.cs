/*
 * Keeps log entries in the file Glog.txt as JSON records, each preceded by a separator marker and
 * followed by a newline; reads split the whole file on that marker and parse every record, and
 * Delete rewrites the file with the records whose ids were not removed.
 */
using Melrinix.GLog.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Melrinix.GLog.Utilities.Enums;

namespace Melrinix.GLog.Repositories
{
    public class TextFileRepository : BaseGLogRepository
    {
        public TextFileRepository(IMessageDetails messageDetails) : base(messageDetails) { }
        static readonly string _glogPath = "Glog.txt";
        static readonly string[] _separator = new[] { "|---Separator---|" };

        /// <summary>
        /// Returns every parseable entry in the file, not a fixed batch; a missing file gives an
        /// empty array and any read error gives null.
        /// </summary>
        public override IGLog[] GetByLimit()
        {
            try
            {
                if (!File.Exists(_glogPath))
                    return Array.Empty<IGLog>();

                string fileText = File.ReadAllText(_glogPath);
                fileText = fileText.Replace("Sales.Model.GeneralLog.GLog", "");
                // The file begins with the marker, so the first piece is empty and skipped: with S
                // as the marker, "S{a}\nS{b}\n" splits into "", "{a}\n" and "{b}\n", giving two
                // entries.
                var entries = fileText.Split(_separator, StringSplitOptions.None);
                var gLogs = new List<Models.GLog>();

                foreach (var entry in entries)
                {
                    if (string.IsNullOrEmpty(entry?.Trim()))
                    {
                        continue;
                    }
                    try
                    {
                        gLogs.Add(JsonConvert.DeserializeObject<Models.GLog>(entry));
                    }
                    catch
                    {
                        // An entry that fails to parse is skipped rather than failing the whole
                        // read.
                        continue;

                    }
                }

                return gLogs.Cast<IGLog>().ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override void Insert(IGLog gLog)
        {
            DoAction(() =>
            {
                File.AppendAllText(_glogPath, string.Join("", _separator) + JsonConvert.SerializeObject(gLog) + Environment.NewLine);
            });
        }

        public override void InsertBulk(IEnumerable<IGLog> gLogs)
        {
            DoAction(() =>
            {
                // A marker before the first record and between the others gives the same layout as
                // repeated Insert calls; an empty sequence writes only a marker, which reads skip.
                var text = string.Join("", _separator) + string.Join(string.Join("", _separator), gLogs.Select(c => $"{JsonConvert.SerializeObject(c)}{Environment.NewLine}"));

                File.AppendAllText(_glogPath, text);
            });
        }
        public override void Delete(long[] ids)
        {
            DoAction(() =>
            {
                // Records that failed to parse are not carried over, so the rewrite leaves them
                // out of the file.
                var kept = GetByLimit().Where(c => !ids.Contains(c.Id));
                File.WriteAllText(_glogPath, string.Concat(kept.Select(c => string.Join("", _separator) + JsonConvert.SerializeObject(c) + Environment.NewLine)));
            }).Wait();
        }
    }
}
