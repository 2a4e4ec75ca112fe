// Stand-in for the Elvilia backend, which cannot be had here: a small HTTP server on 127.0.0.1 that keeps
// all data in memory and computes every answer from it. Data that only a web page would create (templates,
// mail-merge campaigns, CRM objects) comes from seed.json beside the program.
//
//   mono Backend.exe [--port 5055] [--poll-seconds 30] [--token-lifetime 3600] [--files DIR]
//                    [--seed FILE] [--config FILE] [--tracking-port N]
//
// Every URL setting of appSettings.config points here: AppSite is the root, each API a folder below it
// (/identity, /s3, /lumberjack, /pubnub, ...). --tracking-port also listens on a second port: TrackingHost is
// the bare 127.0.0.1, so the tracking links and pixels reach port 80, whose root then answers them
// (tests/run starts it with --tracking-port 80); --files DIR serves DIR under /files/.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace Elvilia.Stubs.Backend
{
    internal static class Program
    {
        private static readonly Router Routes = new Router();
        private static readonly Store Data = new Store();

        private static int Main(string[] args)
        {
            var here = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Settings.SeedFile = Path.Combine(here, "seed.json");
            Settings.ConfigFile = Path.Combine(here, "appSettings.config");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": Settings.Port = int.Parse(args[i + 1]); break;
                    case "--tracking-port": Settings.TrackingPort = int.Parse(args[i + 1]); break;
                    case "--poll-seconds": Settings.PollSeconds = int.Parse(args[i + 1]); break;
                    case "--token-lifetime": Settings.TokenLifetime = int.Parse(args[i + 1]); break;
                    case "--files": Settings.FilesDir = args[i + 1]; break;
                    case "--seed": Settings.SeedFile = args[i + 1]; break;
                    case "--config": Settings.ConfigFile = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            Data.Load();
            UsersApi.Register(Routes, Data);
            ContentApi.Register(Routes, Data);
            MailMergeApi.Register(Routes, Data);
            TrackingApi.Register(Routes, Data);
            PubSubApi.Register(Routes, Data);
            AdminApi.Register(Routes, Data);

            // Long polls hold a pool thread each; start with enough threads that they never queue.
            ThreadPool.SetMinThreads(64, 64);
            var listener = new HttpListener();
            var innerPort = Relay.FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + innerPort + "/");
            listener.Start();
            Relay.Start(Settings.Port, innerPort);
            if (Settings.TrackingPort > 0) Relay.Start(Settings.TrackingPort, innerPort);
            new Thread(Data.TickLoop) { IsBackground = true }.Start();
            Console.WriteLine("Backend listening on {0}/", Settings.BaseUrl);

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            var watch = Stopwatch.StartNew();
            var raw = context.Request;
            Resp resp;
            try
            {
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    raw.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                var req = new Req
                {
                    Raw = raw, Method = raw.HttpMethod, Body = body, Query = raw.QueryString,
                    Path = raw.RawUrl.Split('?')[0]
                };
                bool unlocked;
                var handler = Routes.Find(req, out unlocked);
                if (handler == null) resp = Resp.Json(new { error = "not found" }, 404);
                else if (unlocked) resp = handler(req);
                else lock (Data.Gate) resp = handler(req);
            }
            catch (HttpError e)
            {
                resp = Resp.Json(new { error = e.Message }, e.Status);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                resp = Resp.Json(new { error = e.GetType().Name + ": " + e.Message }, e is JsonException || e is FormatException ? 400 : 500);
            }

            try
            {
                var output = context.Response;
                output.StatusCode = resp.Status;
                output.ContentType = resp.ContentType;
                foreach (var h in resp.Headers) output.Headers[h.Key] = h.Value;
                output.ContentLength64 = resp.Body.Length;
                output.OutputStream.Write(resp.Body, 0, resp.Body.Length);
                output.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("response failed: " + e.Message);
            }
            Console.WriteLine("{0} {1} -> {2} ({3} ms)", raw.HttpMethod, raw.RawUrl, resp.Status, watch.ElapsedMilliseconds);
        }
    }
}
