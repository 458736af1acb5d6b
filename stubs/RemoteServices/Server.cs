/*
 * Stand-in for the remote services the program reaches: the help and support site that takes
 * customer feedback, the commodity tracking service that answers a failure id with support pages,
 * and the telemetry collector. It listens on http://127.0.0.1:<port>/ (first argument, default
 * 8090), appends every request (method, path, query, body) as a JSON line to the file named by
 * the second argument (default remote-services.log), and answers a commodity tracking post with
 * one section whose address carries the posted failure id. Point the program at it with
 * HelpAndSupportUrl, CommodityTrackingUrl and TelemetryUrl in its settings.json.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            string prefix = $"http://127.0.0.1:{(args.Length > 0 ? args[0] : "8090")}/";
            string log = args.Length > 1 ? args[1] : "remote-services.log";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine(prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                File.AppendAllText(log, JsonConvert.SerializeObject(new
                {
                    context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Url.Query, Body = body
                }) + Environment.NewLine);
                string answer = "{}";
                if (context.Request.Url.AbsolutePath.EndsWith("/GetNextPage"))
                {
                    string failureId = (string)JObject.Parse(body).SelectToken("EntryGroup.failureId");
                    answer = JsonConvert.SerializeObject(new
                    {
                        Status = "OK",
                        sections = new[] { new { title = "Support", url = prefix + "support/" + Uri.EscapeDataString(failureId ?? string.Empty) } }
                    });
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
