/*
 * Builds log entries from caller-supplied text plus IMessageDetails and hands them to storage
 * methods that subclasses supply; Upload later reads stored entries in batches, posts them as JSON
 * and deletes the ones the server accepts. Storage writes run through DoAction on the thread pool
 * with exceptions discarded, so storage failures do not reach the caller. UploadAddress and
 * PingHost are static and shared by every repository instance.
 */
using Melrinix.GLog.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using static Melrinix.GLog.Utilities.Enums;
namespace Melrinix.GLog.Repositories
{
    public abstract class BaseGLogRepository : IGLogRepository
    {

        private readonly IMessageDetails _messageDetails;
        public static string UploadAddress { get; set; } = "https://log.example/api/v1/logs";
        public static string PingHost { get; set; } = "google.com";

        protected BaseGLogRepository(IMessageDetails messageDetails)
        {
            _messageDetails = messageDetails;
        }

        /// <summary>
        /// Runs the action on the thread pool and swallows any exception; the returned task lets
        /// callers such as Delete wait, while the Insert methods do not wait on it.
        /// </summary>
        internal static Task DoAction(Action action)
        {
            return Task.Run(() =>
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Walks the InnerException chain, writing message and stack trace for at most three
        /// levels; a chain of five nested exceptions yields the outer one and its first two inner
        /// ones.
        /// </summary>
        internal static string ExceptionTree(Exception ex)
        {
            var exceptions = new StringBuilder();
            int counter = 0;
            do
            {
                exceptions.AppendLine("Exception: " + ex.Message);
                exceptions.AppendLine("Stack Trace: " + ex.StackTrace);
                exceptions.AppendLine();
                ex = ex.InnerException;
                counter++;
            } while (ex != null && counter < 3);

            return exceptions.ToString();
        }
        /// <summary>
        /// Declared async void, so callers cannot await it; the entry is stored only after the
        /// exception text is built on the thread pool.
        /// </summary>
        public async void InserMelrinixError(Exception ex)
        {
            var message = await Task.Run(() => ExceptionTree(ex));

            var gLog = new Models.GLog(LogLevel.Error, message, _messageDetails);
            Insert(gLog);
        }
        public abstract IGLog[] GetByLimit();
        public abstract void Insert(IGLog gLog);
        public abstract void InsertBulk(IEnumerable<IGLog> gLogs);
        public abstract void Delete(long[] ids);
        public void InsertFormOpenned(string formName)
        {
            var message = "Form Openned : " + formName;

            var gLog = new Models.GLog(LogLevel.Info, message, _messageDetails);
            Insert(gLog);
        }
        public void InsertFormClosed(string formName)
        {
            var message = "Form Closed : " + formName;

            var gLog = new Models.GLog(LogLevel.Info, message, _messageDetails);
            Insert(gLog);
        }
        public IGLog GetUsersLog(int usersCount)
        {
            var message = $"Users Count : {usersCount}";

            var gLog = new Models.GLog(LogLevel.Info, message, _messageDetails);
            return gLog;
        }
        public void InsertInfoMessages(string name, string message)
        {
            var mess = $"Info Message : {name} : {message}";

            var gLog = new Models.GLog(LogLevel.Warn, mess, _messageDetails);
            Insert(gLog);
        }

        public IGLog GetScreenLog(double width, double height)
        {
            var message = $"Screen WorkingArea : Width :{width} --- Height : {height}";
            var gLog = new Models.GLog(LogLevel.Info, message, _messageDetails);
            return gLog;
        }

        /// <summary>
        /// Builds three entries and stores them in one InsertBulk call, so the database repository
        /// saves them with a single SaveChanges.
        /// </summary>
        public void LoginLog(int usersCount, double width, double height, int donglesNumber)
        {
            var logs = new[]
            {
                GetUsersLog(usersCount),
                GetScreenLog(width, height),
                GetDonglesNumberLog(donglesNumber)
            };

            InsertBulk(logs);
        }

        public IGLog GetDonglesNumberLog(int donglesNumber)
        {
            var message = $"Dongles Number : {donglesNumber}";

            var gLog = new Models.GLog(LogLevel.Info, message, _messageDetails);
            return gLog;
        }

        /// <summary>
        /// Also sets process-wide ServicePointManager options (TLS 1.2, Expect100Continue) on each
        /// call; the timeout defaults to 15 minutes and a positive timeOut replaces it in minutes,
        /// so 2 gives two minutes.
        /// </summary>
        private static HttpClient GetHttpClient(bool withHeader = true, int timeOut = 0)
        {
            var httpClient = new HttpClient();

            #region Configurations

            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.Timeout = TimeSpan.FromMinutes(15);
            if (timeOut > 0)
                httpClient.Timeout = TimeSpan.FromMinutes(timeOut);


            #endregion

            return httpClient;
        }
        /// <summary>
        /// Loop: post the current batch, delete its ids only on a success status, then fetch again;
        /// it stops on a failed post, when fewer than 50 entries remain, or when an id from the
        /// batch just sent comes back, meaning the delete did not take effect. With the database
        /// repository's batch of 100 and 230 stored rows, two batches go out and the remaining 30
        /// wait for the next call.
        /// </summary>
        public async Task Upload()
        {
            try
            {
                // Without a successful ping the method returns at once and the stored logs stay
                // untouched.
                if (!CanPingHost())
                    return;
                var client = GetHttpClient();
                // A null result from GetByLimit makes logs.Length throw, which the outer catch
                // turns into a silent return.
                var logs = GetByLimit();
                while (logs.Length != 0)
                {
                    var json = JsonConvert.SerializeObject(logs);
                    var data = new StringContent(json, Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(UploadAddress, data);

                    var ids = logs.Select(c => c.Id).ToArray();
                    if (res.IsSuccessStatusCode)
                    {
                        // Delete blocks until the removal finishes, so the following GetByLimit
                        // reads the reduced store.
                        Delete(ids);
                    }
                    else
                    {
                        break;
                    }

                    logs = GetByLimit();
                    if (logs.Length < 50 || logs.Any(c => ids.Contains(c.Id)))
                    {
                        break;
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends one ping with a 32-byte buffer and a one-second timeout; any exception counts as
        /// unreachable.
        /// </summary>
        private static bool CanPingHost()
        {
            try
            {
                var ping = new Ping();
                var host = PingHost;
                var buffer = new byte[32];
                var timeout = 1000;
                var op = new PingOptions();

                PingReply reply = ping.Send(host, timeout, buffer, op);

                return reply.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
