// Stand-in for the central log server, which can't be had on these machines. It listens on the prefix given as its
// argument (for example http://127.0.0.1:5080/), takes POST /api/v1/logs with the JSON array that Upload sends,
// prints one line for each log received (Level, Source and Message) and answers 200; a body that isn't a JSON array
// gets 400, and any other path 404.
using System;
using System.IO;
using System.Net;
using System.Text.Json;

namespace Melrinix.GLog.LogServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                context.Response.StatusCode = Receive(context.Request);
                context.Response.Close();
            }
        }

        private static int Receive(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/api/v1/logs")
            {
                return 404;
            }
            try
            {
                using var logs = JsonDocument.Parse(new StreamReader(request.InputStream).ReadToEnd());
                if (logs.RootElement.ValueKind != JsonValueKind.Array)
                {
                    return 400;
                }
                foreach (var log in logs.RootElement.EnumerateArray())
                {
                    Console.WriteLine($"{log.GetProperty("Level")} {log.GetProperty("Source")} {log.GetProperty("Message")}");
                }
                return 200;
            }
            catch (Exception)
            {
                return 400;
            }
        }
    }
}
