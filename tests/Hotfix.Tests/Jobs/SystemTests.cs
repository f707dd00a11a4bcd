using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Clientproto;
using Game;
using Google.Protobuf;
using Hotfix.Game.Modules.Login;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Dialog;
using UnityEngine;
using vFrame.UI;
using Xunit;
using static Hotfix.Common.Constant.UIDef;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// Quitting, auto-save, session loss, local notifications, analytics, feature locks and red dots,
    /// trigger popups and the GM console.
    /// </summary>
    [Collection("EngineLoop")]
    public class SystemTests
    {
        private const string GmWindow = "GMWindow(Clone)/SafeArea/PanelLeft";
        private const string HomePage = "HomeLayer(Clone)/SafeArea/HomePageContainer/MainHomePage(Clone)";

        [Fact]
        public void QuittingWaitsForTheLastSyncSoTheChangeIsThereAtTheNextLogin()
        {
            using var log = new LogCapture();
            using var session = new GameSession();
            session.LoginAsGuest();
            var gold = Module<PlayerModule>().Gold;
            Gm(session, "adr 2 500");
            var answered = log.Count("[RECV MSG] ID: SetDataReq");

            EngineLoop.Quit();

            // The player sync votes against the quit and quits itself once its upload is answered (within the
            // vote already, when the answer is there before the upload is awaited, as on a busy machine).
            session.Until(() => EngineLoop.HasQuit, 30f, "quit");
            Assert.Equal(answered + 1, log.Count("[RECV MSG] ID: SetDataReq"));
            StartAgain(session);
            Assert.Equal(gold + 500, Module<PlayerModule>().Gold);
        }

        [Fact]
        public void TheTenSecondSyncSavesTheStateThatTheNextLoginGetsBack()
        {
            using var log = new LogCapture();
            using var session = new GameSession();
            session.LoginAsGuest();
            var gold = Module<PlayerModule>().Gold;
            Gm(session, "adr 2 500");
            var saved = log.Count("[RECV MSG] ID: SetDataReq");

            session.Until(() => log.Count("[RECV MSG] ID: SetDataReq") > saved, 30f, "the timer's sync");

            // The system closes the app: no quit vote, so no sync of its own.
            Hotfix.Program.OnApplicationQuit();
            StartAgain(session);
            Assert.Equal(gold + 500, Module<PlayerModule>().Gold);
        }

        [Fact]
        public void ALostSessionShowsTheDialogWhoseButtonQuits()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            // The same device logs in again elsewhere, which gives the account a new session.
            PostGuestLogin(session.ServerUrl, LoginModule.GetLoginInfo());

            // Losing the focus syncs the player, which the server refuses (Ret 23003).
            EngineLoop.SetFocus(false);

            session.Until(() => MessageDialogHigh.IsOpen, 30f, "session dialog");
            session.Click("UILoading/MessageDialog(Clone)/PanelBG/ButtonGreen");
            // The sync was paused by the session error, so the quit goes through at once.
            Assert.True(EngineLoop.HasQuit);
        }

        [Fact]
        public void AnOutdatedClientIsToldToUpdateAtLogin()
        {
            GameSession session;
            Environment.SetEnvironmentVariable("GAMESERVER_MIN_VERSION", "2.0.0");
            try
            {
                session = new GameSession();
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAMESERVER_MIN_VERSION", null);
            }

            using (session)
            {
                session.Click("SafeArea/PlayBtn");

                session.Until(() => session.Screen.Contains("A new version is available"), 60f, "update message");
                Assert.False(session.Find("HomeLayer(Clone)"));
            }
        }

        [Fact]
        public void ATransportErrorShowsANotification()
        {
            using var session = new GameSession(withServer: false);

            session.Click("SafeArea/PlayBtn");

            session.Until(() => session.Screen.Contains("\"Network error ("), 60f, "network error notification");
        }

        [Fact]
        public void TheGmConsoleRunsATypedCommand()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var gold = Module<PlayerModule>().Gold;

            var console = Gm(session, "adr 2 500");

            Assert.Equal(gold + 500, Module<PlayerModule>().Gold);
            Assert.EndsWith("adr 2 500\nadr OK\n", console);
        }

        [Fact]
        public void TheHudButtonsUnlockAtTheirLevelAndTheNewMailShowsARedDot()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var shop = Module<UiBlockingModule>().GetLockState(UiBlockType.ShopUi);
            Assert.False(shop.IsUnLocked());
            Assert.False(session.Find(HomePage + "/PanelBG/PanelRightBottom/ButtonShop"));
            Assert.False(session.Find(HomePage + "/PanelBG/PanelTop/ButtonContent"));

            // The shop opens at level 2, the top buttons (mail among them) at 3.
            Gm(session, "aexp 10");
            Gm(session, "aexp 20");

            session.Until(() => session.Find(HomePage + "/PanelBG/PanelTop/ButtonContent"), 30f, "top buttons");
            Assert.True(session.Find(HomePage + "/PanelBG/PanelRightBottom/ButtonShop"));
            Assert.True(shop.IsUnLocked());
            Assert.True(Module<UiBlockingModule>().GetLockStateToServer()[(int)UiBlockType.ShopUi]);
            // The welcome mail is unread: the server's red point map marks the mail button.
            Assert.True(session.Find(HomePage + "/PanelBG/PanelTop/ButtonContent/ButtonMail/Badge"));
        }

        [Fact]
        public void PausingSchedulesTheNotificationsAndResumingCancelsThem()
        {
            using var log = new LogCapture();
            using var session = new GameSession();
            session.LoginAsGuest();
            Gm(session, "sup 30");

            EngineLoop.SetPause(true);

            // The device shows none here; the controller logs what it scheduled.
            Assert.Contains("Energy full: Your energy is full again.", log.Text);
            Assert.NotEqual(0, ScheduledNotifications());
            EngineLoop.SetPause(false);
            Assert.Equal(0, ScheduledNotifications());
        }

        [Fact]
        public void ALevelUpIsSentToTheAnalytics()
        {
            using var log = new LogCapture();
            using var session = new GameSession();
            session.LoginAsGuest();

            Gm(session, "aexp 10");
            CloseNewTaskDialog(session);

            session.Until(() => session.Find("LevelUpDialog(Clone)"), 30f, "level-up dialog");
            Assert.Contains("[EventLog] level_up_2", log.Text);
            Assert.Contains("[EventLog] guide_finish", log.Text);
            // The action log's 10-second loop sends the queued records (the level's unlocks).
            session.Until(() => log.Text.Contains("[RECV MSG] ID: Action"), 30f, "the action upload");
            Assert.Matches("\\[SEND MSG\\] ID: Action, REQ: .*\"unlockFunc\"", log.Text);
        }

        [Fact]
        public void ASecondLevelUpPopupWaitsUntilTheFirstIsClosed()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            Gm(session, "aexp 10");
            CloseNewTaskDialog(session);
            session.Until(() => session.Find("LevelUpDialog(Clone)"), 30f, "level-up dialog");

            Gm(session, "aexp 20");
            session.Run(1f);

            Assert.Equal("2", LevelShown(session));
            // The close button answers after 2 seconds.
            session.Run(2f);
            session.Click("LevelUpDialog(Clone)/ButtonClose");
            session.Until(() => LevelShown(session) == "3", 30f, "the second level-up dialog");
        }

        // ---- helpers ----

        private static string LevelShown(GameSession session)
        {
            return session.Find("LevelUpDialog(Clone)/SafeArea/ImageBG/TextLevel")
                ? FindObject(session, "LevelUpDialog(Clone)/SafeArea/ImageBG/TextLevel").GetComponent<UIText>().text
                : null;
        }

        /// <summary>
        /// How many local notifications the app side has scheduled on the device.
        /// </summary>
        private static int ScheduledNotifications()
        {
            var controller = GameApp.Instance().GetNotificationController();
            var list = controller.GetType().GetField("_scheduled", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(controller);
            return ((System.Collections.ICollection)list).Count;
        }

        /// <summary>
        /// Opens the GM console from the home screen, sends one typed command and closes the
        /// console again; returns the console's text after the command.
        /// </summary>
        // Level 2 opens the first main task's dialog, and the level-up dialog waits behind it.
        private static void CloseNewTaskDialog(GameSession session)
        {
            session.Until(() => session.Find("NewTaskDialog(Clone)"), 30f, "new task dialog");
            session.Until(() =>
            {
                UnityEngine.EngineLoop.Click("NewTaskDialog(Clone)/ButtonClose");
                session.Run(0.5f);
                return !session.Find("NewTaskDialog(Clone)");
            }, 30f, "close the new task dialog");
        }

        private static string Gm(GameSession session, string command)
        {
            session.Click("HomeLayer(Clone)/SafeArea/ButtonGM");
            session.Until(() => session.Find(GmWindow + "/InputField/ButtonSend"), 30f, "GM window");
            FindObject(session, GmWindow + "/InputField").GetComponent<UIInputField>().text = command;
            session.Click(GmWindow + "/InputField/ButtonSend");
            var text = FindObject(session, GmWindow + "/PanelText/TextContent").GetComponent<UIText>().text;
            session.Click(GmWindow + "/ButtonBack");
            session.Until(() => session.Find(HomePage), 30f, "home page");
            return text;
        }

        /// <summary>
        /// The active object whose path ends with the given one.
        /// </summary>
        private static GameObject FindObject(GameSession session, string pathEnd)
        {
            var path = session.Screen.Split('\n').Select(l => l.Split(" \"")[0].TrimEnd())
                .First(p => p == pathEnd || p.EndsWith("/" + pathEnd));
            return GameObject.Find(path);
        }

        /// <summary>
        /// The engine starts the game again on the same device (same data folder, same server) and
        /// the player logs in as before.
        /// </summary>
        private static void StartAgain(GameSession session)
        {
            EngineLoop.Init();
            new GameObject("Launcher").AddComponent<Launcher>();
            session.LoginAsGuest();
        }

        private static void PostGuestLogin(string serverUrl, string machineId)
        {
            var request = new PackReq
            {
                Cmd = (uint)ID.GuestLogin,
                ReqData = new C2S_GuestLogin { MachineId = machineId }.ToByteString()
            };
            using var http = new HttpClient();
            var reply = http.PostAsync(serverUrl + "/command", new ByteArrayContent(request.ToByteArray())).Result;
            var resp = PackResp.Parser.ParseFrom(reply.Content.ReadAsByteArrayAsync().Result);
            Assert.Equal(0, resp.Ret);
        }

        /// <summary>
        /// Keeps a copy of the game's log (standard error) while it lives.
        /// </summary>
        private sealed class LogCapture : IDisposable
        {
            private readonly TextWriter _old = Console.Error;
            private readonly StringBuilder _text = new StringBuilder();

            public LogCapture()
            {
                Console.SetError(TextWriter.Synchronized(new Tee(_old, _text)));
            }

            public string Text
            {
                get
                {
                    lock (_text)
                    {
                        return _text.ToString();
                    }
                }
            }

            public int Count(string part)
            {
                var text = Text;
                var count = 0;
                for (var i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal))
                {
                    count++;
                }
                return count;
            }

            public void Dispose()
            {
                Console.SetError(_old);
            }

            private sealed class Tee : TextWriter
            {
                private readonly TextWriter _out;
                private readonly StringBuilder _copy;

                public Tee(TextWriter output, StringBuilder copy)
                {
                    _out = output;
                    _copy = copy;
                }

                public override Encoding Encoding => _out.Encoding;

                public override void Write(char value)
                {
                    _out.Write(value);
                    lock (_copy)
                    {
                        _copy.Append(value);
                    }
                }

                public override void Write(string value)
                {
                    _out.Write(value);
                    lock (_copy)
                    {
                        _copy.Append(value);
                    }
                }
            }
        }
    }
}
