/*
 * Drives the game's login, mail, review prompt, profile, settings, account binding, invite and
 * deletion flows through UI paths in a GameSession, then checks the modules, the stored login way
 * and PlayerPrefs behind them. Most tests start with LoginAtLevel3, which types GM commands into
 * the console window; the buddy test uses the JobSteps LoginAtLevel helper instead. OtherPlayer
 * posts a raw guest-login request to the session's server before the local login, and its uid
 * becomes an invite code. Tests that sign in through an SDK log out in finally blocks, and the
 * language test switches back to English in one, so later tests in the EngineLoop collection start
 * from that state.
 */
using System;
using System.Linq;
using System.Net.Http;
using Clientproto;
using Facebook.Unity;
using Game;
using Game.Common;
using Google.Protobuf;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Login;
using Hotfix.Game.Modules.Mail;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Praise;
using Hotfix.Game.Modules.Setting;
using UnityEngine;
using Usdk;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// Social login, mail, the review prompt, the profile, the settings, binding a social account,
    /// invite codes, deleting the account and the friends panel.
    /// </summary>
    [Collection("EngineLoop")]
    public class ProfileTests
    {
        /// <summary>
        /// Prefix of the home page's top button row; the mail, settings and buddy buttons are all
        /// found under it.
        /// </summary>
        private const string Hud = "MainHomePage(Clone)/PanelBG/PanelTop/ButtonContent/";
        private const string Mail = "MailPanel(Clone)/SafeArea/PanelMail/";
        private const string Setting = "SettingPanel(Clone)/SafeArea/Setting/";
        /// <summary>
        /// Unlike the other three prefixes this one has no trailing slash, so every use adds its
        /// own "/".
        /// </summary>
        private const string GmWindow = "GMWindow(Clone)/SafeArea/PanelLeft";

        /// <summary>
        /// A guest login, then the player is brought to level 3 through the GM console, where the
        /// HUD's top buttons (mail, settings) unlock; then the console's further commands.
        /// </summary>
        private static void LoginAtLevel3(GameSession session, params string[] more)
        {
            session.LoginAsGuest();
            // The two aexp commands give 10 and 20 exp, taking a new player from level 1 to 3; any
            // extra commands run after them, in the order given.
            foreach (var command in new[] { "aexp 10", "aexp 20" }.Concat(more))
            {
                // Each command opens the console, types, sends and goes back, so the next round
                // starts again from the home layer.
                session.Click("HomeLayer(Clone)/SafeArea/ButtonGM");
                session.Type(GmWindow + "/InputField", command);
                session.Click(GmWindow + "/InputField/ButtonSend");
                session.Click(GmWindow + "/ButtonBack");
            }

            // The settings button appearing is the sign that level 3 has been reached and the top
            // row has been built.
            session.Until(() => session.Find(Hud + "ButtonSetting"), 30f, "top buttons");
        }

        /// <summary>
        /// Another player, made on the server by a guest login from another device; its uid.
        /// </summary>
        private static string OtherPlayer(GameSession session, string machineId)
        {
            // A PackReq envelope: the command id tells the server which message the serialized
            // ReqData holds.
            var req = new PackReq
            {
                Cmd = (int)ID.GuestLogin,
                ReqData = new C2S_GuestLogin { MachineId = machineId }.ToByteString()
            };
            using var http = new HttpClient();
            // The blocking .Result calls keep this synchronous, so the uid is ready before the
            // test goes on.
            var body = http.PostAsync(session.ServerUrl + "/command", new ByteArrayContent(req.ToByteArray()))
                .Result.Content.ReadAsByteArrayAsync().Result;
            // The reply is unwrapped twice: first the PackResp envelope, then its RespData as an
            // S2C_Login.
            return S2C_Login.Parser.ParseFrom(PackResp.Parser.ParseFrom(body).RespData).Uid;
        }

        [Fact]
        public void AFacebookLoginFromTheOtherWaysReachesTheHomeIsland()
        {
            using var session = new GameSession();
            // The finally block logs the Facebook SDK out even when an assertion fails, so no
            // signed-in state reaches the next test.
            try
            {
                session.Click("SafeArea/AndroidLoginPannel/OtherLogin");
                session.Click("OtherLoginnDialog(Clone)/SafeArea/OterLoginPop/Content/FB");
                session.Until(() => session.Find("HomeLayer(Clone)/SafeArea/HomePageContainer/MainHomePage(Clone)"), 60f);

                var login = Module<LoginModule>();
                Assert.True(login.IsThirdLogin());
                // The login module must hold the same user id as the SDK's current access token.
                Assert.Equal(AccessToken.CurrentAccessToken.UserId, login.GetThirdUserId());
                // The login way is read back from storage, so this checks what the next start
                // would use.
                Assert.Equal(CLoginWay.FACEBOOK, LoginModule.GetLoginWayInStorage());
            }
            finally
            {
                FB.LogOut();
            }
        }

        [Fact]
        public void AFacebookLoginTappedTwiceStillReachesTheHomeIsland()
        {
            using var session = new GameSession();
            try
            {
                session.Click("SafeArea/AndroidLoginPannel/OtherLogin");
                session.Click("OtherLoginnDialog(Clone)/SafeArea/OterLoginPop/Content/FB");
                // The second tap comes while the first login is still waiting for the SDK.
                session.Click("OtherLoginnDialog(Clone)/SafeArea/OterLoginPop/Content/FB");
                session.Until(() => session.Find("HomeLayer(Clone)/SafeArea/HomePageContainer/MainHomePage(Clone)"), 60f);
                // Only the stored login way is checked: the double tap must still end in one
                // working Facebook login.
                Assert.Equal(CLoginWay.FACEBOOK, LoginModule.GetLoginWayInStorage());
            }
            finally
            {
                FB.LogOut();
            }
        }

        [Fact]
        public void AStoreChannelLoginWaitsForThePrivacyPolicyThenReachesTheHomeIsland()
        {
            using var session = new GameSession();
            // A store channel signs in through the platform SDK; its login screen has no guest Play.
            GameApp.Instance().GetGameConfig().channel = "taptap";
            try
            {
                // This first toggle click leaves the policy unaccepted, as the refused login below
                // shows; the second toggle click accepts it.
                session.Click("Privacy2/ToggleRead");
                // The notification panel is made while the login screen opens; a refused click can be repeated.
                session.Until(() => EngineLoop.Click("TapTapLoginPanel/TapTapLogin")
                    && session.Screen.Contains("Please read and accept the privacy policy first."), 30f);
                // The refusal must come before any sign-in through the SDK.
                Assert.False(UsdkApi.IsAccountLoggedIn());

                session.Click("Privacy2/ToggleRead");
                session.Click("TapTapLoginPanel/TapTapLogin");
                session.Until(() => session.Find("HomeLayer(Clone)/SafeArea/HomePageContainer/MainHomePage(Clone)"), 60f);
                Assert.True(Module<LoginModule>().IsThirdLogin());
                Assert.Equal(CLoginWay.TAPTAP, LoginModule.GetLoginWayInStorage());
            }
            finally
            {
                // Logs the SDK account out whether or not the test passed.
                UsdkApi.Logout(string.Empty);
            }
        }

        [Fact]
        public void TheWelcomeMailIsReadAndItsGiftReceived()
        {
            using var session = new GameSession();
            LoginAtLevel3(session);
            var player = Module<PlayerModule>();
            var gold = player.Gold;
            // Balances are read after login, so the mail's 100 gold and 10 diamonds are measured
            // as increments.
            var diamond = player.Diamond;

            session.Click(Hud + "ButtonMail");
            session.Click(Mail + "MailList/ScrollMail/Viewport/Content/Item_0/Normal");
            // Mail 0 is the list's first item, the one clicked above.
            session.Until(() => Module<MailModule>().GetMail(0).ReadFlag, 10f);
            Assert.Contains("/TextTitle \"Welcome!\"", session.Screen);
            session.Click(Mail + "MailList/ButtonReceive");

            session.Until(() => player.Gold == gold + 100, 10f);
            Assert.Equal(diamond + 10, player.Diamond);
            session.Click(Mail + "MailList/ButtonDelete");
            // Deleting the read and received mail leaves the list empty.
            session.Until(() => Module<MailModule>().GetSimpleMailCount() == 0, 10f);
        }

        [Fact]
        public void TheFirstPlankAsksForAReviewAndTheScorePaysWhenTheGameIsBack()
        {
            using var session = new GameSession();
            // A fresh guest with no level-ups, so the plank merge is the first thing that happens
            // on the board.
            session.LoginAsGuest();
            var player = Module<PlayerModule>();

            // A twig moved next to the other two merges the three into a plank (CommentConf_Comment 1).
            Assert.True(EngineLoop.Drag(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(1, 1))), TileMarker(new Vector2Int(2, 2))));

            session.Click("PraiseDialog(Clone)/SafeArea/ButtonScore");
            session.Until(() => !session.Find("PraiseDialog(Clone)"), 10f);
            // Scoring closes the dialog and opens the review page, which appears in the recorded
            // list of opened URLs.
            Assert.Contains("http://127.0.0.1:18080/review", Application.StandInOpenedUrls);
            // Diamonds are read only after the dialog closes, so the 5 counted below are paid on
            // the focus return alone.
            var diamond = player.Diamond;

            // Back from the store page.
            EngineLoop.SetFocus(false);
            EngineLoop.SetFocus(true);
            // Checked right after the focus change, with no session.Run between them.
            Assert.Equal(diamond + 5, player.Diamond);
            // The praise list records entry 1, the one the plank triggered.
            Assert.Contains(1, Module<PraiseModule>().GetPraiseData().PraiseList);
        }

        [Fact]
        public void TheBuddyButtonOpensTheFriendsPanel()
        {
            // The buddy button unlocks at level 10 (Uideblocking 112).
            using var session = LoginAtLevel(10);

            // LoginAtLevel closes each level's popups on the way up, so nothing covers the HUD
            // here.
            session.Click(Hud + "ButtonBuddy");
            // The friends panel is drawn from the shop's prefab.
            session.Until(() => session.Find("ShopPanel(Clone)"), 10f, "the friends panel");
        }

        [Fact]
        public void TheNameIsChangedAndTheIdCopied()
        {
            using var session = new GameSession();
            LoginAtLevel3(session);

            session.Click(Hud + "ButtonSetting");
            // Typed at 28 characters; the wait below expects "Captain Nemo", the first 12, so the
            // stored name is cut to that length.
            session.Type(Setting + "InputName", "Captain Nemo of the Nautilus");
            var player = Module<PlayerModule>();
            session.Until(() => player.GetUserName() == "Captain Nemo", 10f);
            session.Click(Setting + "InputId/ButtonCopy");

            // The copy button puts the player's UID on the system clipboard.
            session.Until(() => GUIUtility.systemCopyBuffer == player.UID, 10f);
            Assert.Contains("TipDialog(Clone)/SafeArea/PanelBG/TextContent \"ID copied.\"", session.Screen);
        }

        [Fact]
        public void TheAvatarIsChangedToAnotherCharacterOfTheIsland()
        {
            using var session = new GameSession();
            // Three gardening gloves merge into the gardener (NpcConf_Npc 6201): his picture is unlocked.
            LoginAtLevel3(session, "ag 6002 3", "mg 3");

            session.Click(Hud + "ButtonSetting");
            session.Click(Setting + "ButtonHeadBG");
            // Item1 is the gardener's picture, as the wait for head id 6201 confirms.
            session.Click("SettingIconDialog(Clone)/SafeArea/PanelBG/ScrollIcon/Viewport/Content/Item1");
            session.Click("SettingIconDialog(Clone)/SafeArea/PanelBG/ButtonClose");
            var player = Module<PlayerModule>();
            session.Until(() => player.GetUserHeadId() == 6201, 10f, "the new head");
        }

        [Fact]
        public void MusicSoundCollectAndLanguageAreSwitchedAndTheLinksOpened()
        {
            using var session = new GameSession();
            LoginAtLevel3(session);
            var settings = Module<SettingModule>();
            // A new login starts with music on; each toggle below flips one setting.
            Assert.True(settings.IsSoundOn());

            session.Click(Hud + "ButtonSetting");
            session.Click(Setting + "MusicSetting/ToggleMusic");
            session.Click(Setting + "MusicSetting/ToggleSound");
            session.Click(Setting + "MusicSetting/ToggleCollect");

            Assert.False(settings.IsSoundOn());
            Assert.False(settings.IsSoundEffectOn());
            Assert.True(settings.IsGoodsCollectOn());
            // The defaults passed are the opposite of the expected values, so a key that was never
            // written would fail the check.
            Assert.Equal(0, PlayerPrefs.GetInt("sound", 1));
            Assert.Equal(1, PlayerPrefs.GetInt("goods_collect", 0));
            // Switching it off asks first; the popup's green button switches it off.
            session.Click(Setting + "MusicSetting/ToggleCollect");
            session.Click("GoodsCollectPopup(Clone)/SafeArea/PanelBG/GroupButton/ButtonGreen");
            session.Until(() => !settings.IsGoodsCollectOn(), 10f, "collect off");

            session.Click(Setting + "BottomPrivacy/ButtonPrivacyPolicy");
            Assert.Contains(Application.StandInOpenedUrls, u => u.EndsWith("/privacy"));
            // A key that the SDK settings lack gives the caller's default.
            Assert.Equal("none", Singleton<HotfixApp>.Instance().GetSdkManager().GetStringValue("privacy", "helpUrl", "none"));

            session.Click(Setting + "ButtonLanguage");
            try
            {
                // The language buttons are named by the enum's integer value.
                session.Click("SettingLanguageDialog(Clone)/SafeArea/PanelBG/GroupLanguage/Language" + (int)LanguageType.ChineseSimplified);
                Assert.Equal(LanguageType.ChineseSimplified, settings.GetCurrentLanguage());
                Assert.Contains("/ButtonLanguage/Text \"简体中文\"", session.Screen);
                session.Click("SettingLanguageDialog(Clone)/SafeArea/PanelBG/ButtonClose");
                session.Until(() => !session.Find("SettingLanguageDialog(Clone)"), 10f);
            }
            finally
            {
                // Back to English in any case, since other tests match English texts such as
                // "Welcome!".
                GameApp.Instance().ChangeLanguage(LanguageType.English);
            }

            // The second tab: the community links.
            session.Click("SettingPanel(Clone)/SafeArea/ImageBG/Tab1");
            // The first community item's Go button opens a link ending in /community.
            session.Click("SettingPanel(Clone)/SafeArea/Community/ScrollView/Viewport/Content/Item0/ButtonGo");
            Assert.Contains(Application.StandInOpenedUrls, u => u.EndsWith("/community"));

            // Music switched twice in a row: only the last track plays.
            var audio = Singleton<HotfixApp>.Instance().GetAudioManager();
            // Two PlayMusic calls with no frames between them; one second later exactly one source
            // in the music group may be playing.
            audio.PlayMusic("Assets/Bundles/Audio/Music/a.mp3", 1f, true);
            audio.PlayMusic("Assets/Bundles/Audio/Music/b.mp3", 1f, true);
            session.Run(1f);
            Assert.Single(GameObject.Find("Audio/MusicGroup").GetComponentsInChildren<AudioSource>(), a => a.isPlaying);
        }

        [Fact]
        public void AFacebookAccountIsBoundAndUnbound()
        {
            using var session = new GameSession();
            LoginAtLevel3(session);
            try
            {
                session.Click(Hud + "ButtonSetting");
                // Binding keeps the guest session and shows the Facebook logout button; the stored
                // login way turns to Facebook.
                session.Click(Setting + "SNSLogin/ButtonFB");
                session.Until(() => session.Find(Setting + "SNSLogout/ButtonFBLogout"), 10f);
                Assert.Equal(CLoginWay.FACEBOOK, LoginModule.GetLoginWayInStorage());
                Assert.Equal("facebook", Module<LoginModule>().GetLoginPlatformName());

                session.Click(Setting + "SNSLogout/ButtonFBLogout");
                // Confirming the unbind quits the game, after which the stored way is guest again
                // and the SDK is signed out.
                session.Click("SimpleDialog(Clone)/SafeArea/PanelBG/GroupButton/ButtonGreen");
                session.Until(() => EngineLoop.HasQuit, 10f);
                Assert.Equal(CLoginWay.GUEST, LoginModule.GetLoginWayInStorage());
                Assert.False(FB.IsLoggedIn);
            }
            finally
            {
                FB.LogOut();
            }
        }

        [Fact]
        public void AnotherPlayersInviteCodeGivesGoldAndDiamondsOnce()
        {
            using var session = new GameSession();
            // Called before the local login, against the same session's server; the returned uid
            // is what gets typed as the code.
            var code = OtherPlayer(session, "friend-device");
            LoginAtLevel3(session);
            var player = Module<PlayerModule>();
            var gold = player.Gold;
            var diamond = player.Diamond;

            session.Click(Hud + "ButtonSetting");
            session.Click("SettingPanel(Clone)/SafeArea/Setting/ButtonInviteCode");
            session.Type("InviteCodeDialog(Clone)/SafeArea/PanelBG/InputField", code);
            session.Click("InviteCodeDialog(Clone)/SafeArea/PanelBG/ExchangeButton");

            // Redeeming pays 100 gold and 10 diamonds and closes the dialog; the test redeems the
            // code only once.
            session.Until(() => player.Gold == gold + 100, 10f);
            Assert.Equal(diamond + 10, player.Diamond);
            session.Until(() => !session.Find("InviteCodeDialog(Clone)"), 10f);
        }

        [Fact]
        public void DeletingTheAccountQuitsTheGame()
        {
            using var session = new GameSession();
            // Account deletion is offered on the App Store CN channel only.
            GameApp.Instance().GetGameConfig().channel = "AppStoreCN";
            LoginAtLevel3(session);
            session.Click(Hud + "ButtonSetting");
            session.Click(Setting + "ButtonDeleteAccount");
            // Two confirmations: the deletion dialog, then the message that follows it; the game
            // then quits.
            session.Click("AccountDeletionConfirmDialog(Clone)/PanelBG/ButtonDelete");
            session.Click("MessageDialog(Clone)/PanelBG/ButtonGreen");

            session.Until(() => EngineLoop.HasQuit, 10f);
        }
    }
}
