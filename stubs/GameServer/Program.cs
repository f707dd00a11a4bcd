// Game server stand-in (not the real server): an HTTP listener on 127.0.0.1 that takes the
// client's PackReq posts on /account and /command and answers PackResp, dispatching by Cmd.
//   usage: GameServer [port (default 18080)] [config folder (default: src/StreamingAssets/Config,
//          found upward from the program's folder or the current folder)]
using System;
using System.IO;
using System.Net;
using Clientproto;
using Google.Protobuf;

namespace GameServer
{
    public static class Program
    {
        public const int DefaultPort = 18080;
        private const string ConfigFolder = "src/StreamingAssets/Config";

        public static int Main(string[] args)
        {
            var port = DefaultPort;
            if (args.Length > 0 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535))
            {
                Console.Error.WriteLine("usage: GameServer [port] [config folder]");
                return 2;
            }

            var configDir = args.Length > 1 ? args[1] : FindConfigFolder();
            if (configDir == null || !Directory.Exists(configDir))
            {
                Console.Error.WriteLine("GameServer: no config folder ({0}); new scenes start with an empty board",
                    configDir ?? ConfigFolder + " not found");
                configDir = null;
            }

            var start = new StartingData(configDir);
            var address = "http://127.0.0.1:" + port;
            var handlers = new Handlers(new PlayerStore(start), address);

            var listener = new HttpListener();
            listener.Prefixes.Add(address + "/");
            listener.Start();
            Console.WriteLine("GameServer stand-in listening on {0} (config {1}: {2} areas, {3} tiles)",
                address, configDir ?? "none", start.AreaCount, start.TileCount);

            // One request at a time, so the handlers need no locks.
            while (true)
            {
                Serve(listener.GetContext(), handlers);
            }
        }

        /// <summary>
        /// The first src/StreamingAssets/Config found in the program's folder, the current folder
        /// or one of their parents.
        /// </summary>
        private static string FindConfigFolder()
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, ConfigFolder);
                    if (Directory.Exists(candidate))
                    {
                        return candidate;
                    }
                }
            }

            return null;
        }

        private static void Serve(HttpListenerContext context, Handlers handlers)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url?.AbsolutePath.TrimEnd('/');
                if (request.HttpMethod != "POST" || (path != "/account" && path != "/command"))
                {
                    response.StatusCode = 404;
                    return;
                }

                PackReq packReq;
                try
                {
                    packReq = PackReq.Parser.ParseFrom(request.InputStream);
                }
                catch (InvalidProtocolBufferException)
                {
                    response.StatusCode = 400;
                    return;
                }

                PackResp packResp;
                try
                {
                    packResp = handlers.Handle(packReq);
                }
                catch (Exception e)
                {
                    Console.WriteLine("  {0}: {1}", (ID)packReq.Cmd, e);
                    packResp = new PackResp { Cmd = packReq.Cmd, Ret = Handlers.ServerError, ServerTime = PlayerStore.Now() };
                }

                Console.WriteLine("{0} {1} uid={2} -> ret {3}", path, (ID)packReq.Cmd, packReq.Uid, packResp.Ret);
                var body = packResp.ToByteArray();
                response.StatusCode = 200;
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("GameServer: request failed: {0}", e.Message);
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                    // The client went away; nothing to answer.
                }
            }
        }
    }
}
