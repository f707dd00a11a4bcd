using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Game;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Guide;
using UnityEngine;

namespace Hotfix.Tests
{
    /// <summary>
    /// Runs the game as the engine does (a GameObject with the launcher, the player loop stepped with a
    /// fixed step) against the game server stand-in on a loopback port, with a fresh data folder, so each
    /// session is a new device and a new player.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        private const float Step = 1f / 30f;
        private readonly Process _server;
        private readonly string _dataDir;

        public string ServerUrl { get; }

        public GameSession(bool withServer = true)
        {
            _dataDir = Path.Combine(Path.GetTempPath(), "hotfix-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOTFIX_DATA_DIR", _dataDir);
            var port = FreePort();
            ServerUrl = "http://127.0.0.1:" + port;
            if (withServer)
            {
                _server = StartServer(port);
            }

            EngineLoop.Init();
            ResetApp();
            new GameObject("Launcher").AddComponent<Launcher>();
            GameApp.Instance().GetGameConfig().platformUrl = ServerUrl;
        }

        /// <summary>
        /// From the login screen through Play to the home island's HUD.
        /// </summary>
        public void LoginAsGuest()
        {
            Click("SafeArea/PlayBtn");
            Until(() => Find("HomeLayer(Clone)/SafeArea/HomePageContainer/MainHomePage(Clone)"), 60f);
            // A new player's first guide (a welcome talk) holds popups and the sync until it is closed.
            var guide = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<GuideModule>();
            Until(() =>
            {
                EngineLoop.Click("GuideAwakeTalkPanel(Clone)/SafeArea/ImageBG/ImageTipsBG/Button");
                return guide.GuideGroupIsComplete(1) && guide.GetDoingGuideIds().Count == 0;
            }, 30f, "the first guide");
        }

        public void Click(string path, float seconds = 30f)
        {
            Until(() => EngineLoop.Click(path), seconds, "click " + path);
        }

        public void Drag(string from, string to, float seconds = 30f)
        {
            Until(() => EngineLoop.Drag(from, to), seconds, "drag " + from + " " + to);
        }

        public void Type(string path, string text, float seconds = 30f)
        {
            Until(() => EngineLoop.Type(path, text), seconds, "type " + path);
        }

        public void Run(float seconds)
        {
            EngineLoop.RunFor(seconds, Step);
        }

        public string Screen => EngineLoop.DumpScreen();

        /// <summary>
        /// True when an active object's path ends with the given one (same-named siblings' "#2"... aside).
        /// </summary>
        public bool Find(string pathEnd)
        {
            foreach (var line in Screen.Split('\n'))
            {
                var printed = line.Split(" \"")[0].Split(" [")[0].TrimEnd();
                foreach (var path in new[] { printed, Regex.Replace(printed, "#[0-9]+(?=/|$)", "") })
                {
                    if (path == pathEnd || path.EndsWith("/" + pathEnd))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void Until(Func<bool> done, float seconds, string what = null)
        {
            // Network replies arrive in real time, so the loop also waits a little between frames.
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException((what ?? "waiting") + "\n" + Screen);
                }
                EngineLoop.Step(Step);
                Thread.Sleep(1);
            }
        }

        public void Dispose()
        {
            // The quit waits for the player sync's last upload; the game is torn down once it has quit.
            EngineLoop.Quit();
            Until(() => EngineLoop.HasQuit, 30f, "quit");
            ResetApp();
            if (_server != null && !_server.HasExited)
            {
                _server.Kill();
                _server.WaitForExit();
            }
            try
            {
                Directory.Delete(_dataDir, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// As a new process: the app side (settings, event dispatcher and its listeners) is made anew.
        /// </summary>
        private static void ResetApp()
        {
            typeof(vFrame.Core.Singletons.Singleton<GameApp>)
                .GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Process StartServer(int port)
        {
            var dll = Path.Combine(AppContext.BaseDirectory, "GameServer", "GameServer.dll");
            var config = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Config");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{config}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            var server = Process.Start(info);
            var ready = new ManualResetEventSlim();
            server.OutputDataReceived += (_, e) =>
            {
                if (e.Data != null && e.Data.Contains("listening"))
                {
                    ready.Set();
                }
            };
            server.ErrorDataReceived += (_, _) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(30)))
            {
                server.Kill();
                throw new TimeoutException("the game server stand-in did not start");
            }
            return server;
        }
    }
}
