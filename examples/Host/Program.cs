// The host's part of the engine: it creates the launcher's GameObject and runs the player loop in real
// time, taking commands on standard input: click PATH, press PATH, drag PATH PATH, drag PATH X Y, type PATH TEXT,
// focus 0|1, pause 0|1, screen, wait SECONDS, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// How long click, press, drag and type keep retrying before the host prints "not found"
        /// and moves on to the next command.
        /// </summary>
        private const float CommandTimeout = 30f;
        /// <summary>
        /// Frames run after every command except screen, quit and wait, so that the game has
        /// reacted before the next command is read.
        /// </summary>
        private const float SettleSeconds = 3f;
        private const float PressSeconds = 1f;
        private const float QuitTimeout = 30f;

        public static int Main()
        {
            EngineLoop.Init();
            new GameObject("Launcher").AddComponent<Game.Launcher>();

            var lines = new BlockingCollection<string>();
            // Console.ReadLine blocks, so it runs on its own thread and frames keep running while
            // no input arrives. As a background thread it does not keep the process alive once
            // Main returns.
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                // End of input: once the queue is drained, the main loop leaves and quits the game
                // as "quit" would.
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            var last = 0.0;
            void Frame()
            {
                // About 15 ms per frame. The delta passed on is measured wall-clock time, so a
                // slow frame reports its true length.
                Thread.Sleep(15);
                var now = clock.Elapsed.TotalSeconds;
                EngineLoop.Step((float)(now - last));
                last = now;
            }
            void RunFor(float seconds)
            {
                var end = clock.Elapsed.TotalSeconds + seconds;
                while (clock.Elapsed.TotalSeconds < end)
                {
                    Frame();
                }
            }
            // Checks done before each frame, so a condition that already holds costs no frame.
            // Returns false once the given seconds of wall-clock time have passed.
            bool RunUntil(Func<bool> done, float seconds)
            {
                var end = clock.Elapsed.TotalSeconds + seconds;
                while (!done())
                {
                    if (clock.Elapsed.TotalSeconds > end)
                    {
                        return false;
                    }
                    Frame();
                }
                return true;
            }

            while (true)
            {
                // No command waiting: run a frame so the game keeps going between commands.
                if (!lines.TryTake(out var line))
                {
                    if (lines.IsCompleted)
                    {
                        break;
                    }
                    Frame();
                    continue;
                }

                // Empty entries are dropped, so several spaces count as one separator.
                var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }

                switch (parts[0])
                {
                    case "click" when parts.Length == 2:
                        Report(RunUntil(() => EngineLoop.Click(parts[1]), CommandTimeout), line);
                        RunFor(SettleSeconds);
                        break;
                    case "press" when parts.Length == 2:
                        // The second argument runs PressSeconds of frames whenever Press calls it.
                        Report(RunUntil(() => EngineLoop.Press(parts[1], () => RunFor(PressSeconds)), CommandTimeout), line);
                        RunFor(SettleSeconds);
                        break;
                    case "drag" when parts.Length == 3:
                        Report(RunUntil(() => EngineLoop.Drag(parts[1], parts[2]), CommandTimeout), line);
                        RunFor(SettleSeconds);
                        break;
                    // Invariant culture, so "1.5" parses under any system locale. Coordinates that
                    // do not parse fall through to "unknown command".
                    case "drag" when parts.Length == 4 && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                                                     && float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var y):
                        Report(RunUntil(() => EngineLoop.Drag(parts[1], new Vector2(x, y)), CommandTimeout), line);
                        RunFor(SettleSeconds);
                        break;
                    case "type" when parts.Length >= 3:
                        // The text is everything after the path, with inner spaces kept: "type A/B
                        // hello  world" gives "hello  world".
                        var text = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)[2].Trim();
                        Report(RunUntil(() => EngineLoop.Type(parts[1], text), CommandTimeout), line);
                        RunFor(SettleSeconds);
                        break;
                    // Only 0 or 1 are accepted. Any other value falls through to "unknown
                    // command".
                    case "focus" when parts.Length == 2 && (parts[1] == "0" || parts[1] == "1"):
                        EngineLoop.SetFocus(parts[1] == "1");
                        RunFor(SettleSeconds);
                        break;
                    case "pause" when parts.Length == 2 && (parts[1] == "0" || parts[1] == "1"):
                        EngineLoop.SetPause(parts[1] == "1");
                        RunFor(SettleSeconds);
                        break;
                    // Prints the dump at once; no frames run.
                    case "screen":
                        Console.WriteLine(EngineLoop.DumpScreen());
                        break;
                    case "wait" when parts.Length == 2 && float.TryParse(parts[1], out var seconds):
                        RunFor(seconds);
                        break;
                    case "quit":
                        return Quit(RunUntil);
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
            }

            return Quit(RunUntil);
        }

        // The game's quit vote may hold the quit back (the last sync); the loop runs on until the game has quit.
        private static int Quit(Func<Func<bool>, float, bool> runUntil)
        {
            EngineLoop.Quit();
            // Exit code 1 when HasQuit has not become true within QuitTimeout seconds of running
            // frames.
            if (!runUntil(() => EngineLoop.HasQuit, QuitTimeout))
            {
                Console.WriteLine("the game did not quit within " + QuitTimeout + " s");
                return 1;
            }
            return 0;
        }

        private static void Report(bool done, string command)
        {
            if (!done)
            {
                Console.WriteLine("not found: " + command);
            }
        }
    }
}
