using System;
using System.Linq;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Scene;
using Xunit;
using Xunit.Abstractions;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// Areas, island plots, island levels, balloons, spirits,
    /// unlimited energy and travel.
    /// </summary>
    [Collection("EngineLoop")]
    public class AreaTests
    {
        private readonly ITestOutputHelper _out;

        public AreaTests(ITestOutputHelper output)
        {
            _out = output;
        }

        /// <summary>
        /// Exp as every source pays it (merge, build, task): the scene module's add.
        /// </summary>
        private static void GainALevel(GameSession session)
        {
            // Ten exp is the whole of level 1's bar, so one call takes a new guest from level 1 to
            // exactly level 2.
            Module<SceneModule>().AddSceneResources(ResourceType.Exp, 10);
            // Level 2 also brings the first main task, whose popup comes first.
            const string task = "NewTaskDialog(Clone)/ButtonClose";
            // The close button is waited for first, since a tap before the popup is made would
            // find nothing.
            session.Until(() => session.Find(task), 10f);
            // The tap is repeated until the popup is really gone, because an early tap can come
            // before the button answers.
            session.Until(() => UnityEngine.EngineLoop.Click(task) && Gone(session, task), 20f, "close " + task);
            // The level-up dialog shows only once the task popup has closed.
            session.Until(() => session.Find("LevelUpDialog(Clone)/SafeArea/ImageBG/TextLevel"), 10f);
        }

        [Fact]
        public void AFoggedAreaOpensByLevelThenKey()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var areas = Module<AreaModule>();
            var scene = Module<SceneModule>();
            // The fog's lock popup opens by itself after login and names level 2 as the area's
            // need.
            session.Until(() => session.Find("FogLockedPopup(Clone)/ImageCivilization/TextName"), 10f);
            Assert.Contains("FogLockedPopup(Clone)/ImageLevelLock/TextLevel \"2\"", session.Screen);

            // Below the area's level the tap only tells what is missing.
            session.Click("Fog-102(Clone)/Fog");
            // Only the start of the message is matched, so the rest of its wording may change.
            session.Until(() => session.Screen.Contains("NotificationPanel(Clone)/TextMessage \"Reach level 2"), 5f);
            Assert.Equal(AreaState.Locked, areas.GetArea(102).State);

            // The area also asks for the chef.
            MergeTheChef(session);

            // The level reached: the fog turns to the key popup, whose send button waits for a key.
            GainALevel(session);
            // The dialog is left open 2.5 s before its close is tapped; the reward test waits the
            // same before its ad button.
            session.Run(2.5f);
            session.Click("LevelUpDialog(Clone)/ButtonClose");
            session.Until(() => session.Find("KeyPopup(Clone)/SliderProgress/TextKeyProgress"), 10f);
            // Level and chef are met but the key is not, so the area is unactivated, not yet open.
            Assert.Equal(AreaState.Unactivated, areas.GetArea(102).State);
            // With no key in hand the send button is not shown.
            Assert.False(session.Find("KeyPopup(Clone)/PanelBG/ButtonSend"));

            scene.AddSceneResources(ResourceType.Key, 1);
            session.Click("KeyPopup(Clone)/PanelBG/ButtonSend");

            session.Until(() => session.Find("AreaActivePanel(Clone)/SafeArea/ImageTitle/TextTitle"), 10f);
            Assert.Contains("AreaActivePanel(Clone)/SafeArea/ImageTitle/TextTitle \"Meadow\"", session.Screen);
            Assert.Equal(AreaState.Activated, areas.GetArea(102).State);
            // The send spends exactly the one key added.
            Assert.Equal(0, scene.CurrentKey);
            Assert.False(session.Find("Fog-102(Clone)"));
        }

        [Fact]
        public void ALevelUpPaysTheLevelRewardAndTheAdPaysItAgain()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            // Both balances are read before the level, so only its rewards are counted.
            var player = Module<Game.Modules.Player.PlayerModule>();
            var gold = player.Gold;
            var diamond = player.Diamond;

            GainALevel(session);

            // LevelConf_Level level 2: 100 coins, 5 diamonds, 20 energy.
            Assert.Contains("RewardCoin/TextNum \"100\"", session.Screen);
            Assert.Equal(2, Module<SceneModule>().CurrentLevel);
            Assert.Equal(gold + 100, player.Gold);
            Assert.Equal(diamond + 5, player.Diamond);
            session.Run(2.5f);
            session.Click("LevelUpDialog(Clone)/ButtonAd");
            session.Until(() => !session.Find("LevelUpDialog(Clone)"), 10f);
            // The ad pays the whole reward once more: 100 + 100 coins and 5 + 5 diamonds.
            Assert.Equal(gold + 200, player.Gold);
            Assert.Equal(diamond + 10, player.Diamond);
        }

        [Fact]
        public void AnIslandPlotIsBoughtWithDiamondsFromItsBalloon()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var player = Module<Game.Modules.Player.PlayerModule>();
            var diamond = player.Diamond;

            session.Click("LandBalloonPackage(Clone)/Content");
            session.Until(() => session.Find("BuyLandPanel(Clone)/SafeArea/LandGift/ButtonBuy_Coin"), 10f);
            // PayConf_Islands gift 1: area 991 for 30 diamonds (function 2001 is 0: diamonds, not IAP).
            Assert.Contains("BuyLandPanel(Clone)/SafeArea/LandGift/ButtonBuy_Coin/TextPrice \"30\"", session.Screen);
            // The panel is given a second before its buy button is tapped.
            session.Run(1f);
            session.Click("BuyLandPanel(Clone)/SafeArea/LandGift/ButtonBuy_Coin");

            session.Until(() => !session.Find("BuyLandPanel(Clone)"), 10f);
            Assert.Equal(diamond - 30, player.Diamond);
            Assert.True(Module<BuyLandModule>().GetLandByGiftId(1).IsBuy());
            // Buying opens every block of area 991, not just the first.
            Assert.All(Module<BlockModule>().GetAreaBlocks(991), b => Assert.Equal(BlockState.Open, b.State));
            Assert.False(session.Find("LandBalloonPackage(Clone)"));
        }

        [Fact]
        public void TravelToTheSideIslandOnceItsLevelIsReached()
        {
            // Uideblocking 107 and SceneConf_Scene: travel and the side island open at level 5.
            using var session = LoginAtLevel(5);
            var scene = Module<SceneModule>();
            const string goTo = "MainHomePage(Clone)/PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonGoTo";
            const string sideIsland = "TravelDialog(Clone)/SafeArea/ScrollView/Viewport/Content/TravelItem2/Button";
            OpenTheIslandEvent(session);
            session.Click(goTo);

            // The island event opens its island; the side island is reached from there.
            session.Click("TravelDialog(Clone)/SafeArea/ScrollView/Viewport/Content/TravelItem4/Button");
            session.Until(() => session.Find("ActivityHomePage(Clone)"), 30f, "event island");
            // The event island is scene 4 and the side island is scene 2.
            Assert.Equal(4, scene.CurrentSceneId);

            session.Click("ActivityHomePage(Clone)/PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonGoTo");
            session.Click(sideIsland);
            session.Until(() => session.Find("MysteryHomePage(Clone)"), 30f, "side island");
            Assert.Equal(2, scene.CurrentSceneId);
            // Travel swaps the home page out rather than leaving it under the island's page.
            Assert.False(session.Find("MainHomePage(Clone)"));
        }
    }
}
