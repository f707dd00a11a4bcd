using System;
using System.Linq;
using Game.Scenes;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Maintain;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.ViceIsland;
using UnityEngine;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// The side island's theme tasks, titles and artworks. Scene 2 starts with
    /// area 201 (FogConf_Fog/FogConf_Tile: three twigs at (1,1)-(3,1), polish at (5,3), a statue at
    /// (5,5)), its artwork 11001 (ViceIsland_Statue) and theme 1 (ViceIsland_ThemeActivation, theme
    /// task group 0: the artwork placeholder's task id).
    /// </summary>
    [Collection("EngineLoop")]
    public class IslandTests
    {
        [Fact]
        public void MergingOnTheSideIslandFinishesAThemeTaskWhosePointsPayTheReward()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            TravelToTheSideIsland(session);
            var themeTasks = Module<ThemeTaskModule>();
            var player = Module<PlayerModule>();

            // ViceIsland_ThemeTask 1: make one plank on the side island (10 points; 10 points pay 50
            // coins in ViceIsland_ThemeTaskAward).
            var twig = Goods.GetGoodsByLocation(new Vector2Int(1, 1));
            Assert.True(EngineLoop.Drag(ViewOf(twig), TileMarker(new Vector2Int(2, 2))));
            session.Run(1f);
            Assert.Equal((int)TaskStateTypeDef.Completed, themeTasks.GetThemeTaskInfo(1).State);
            session.Click("TaskPopup(Clone)/PanelBG");
            session.Until(() => session.Find("ThemeIslandDialog(Clone)/SafeArea/ImageTitle/TextTitle"), 10f);
            Assert.True(session.Find("TaskPopup(Clone)/RedPoint"));
            const string dialog = "ThemeIslandDialog(Clone)/SafeArea/";
            session.Click(dialog + "GridScrollView/Viewport/Content/Item0/Button");
            session.Until(() => session.Find(dialog + "GridScrollView/Viewport/Content/Item0/Finished"), 5f);
            // The ticket flies to the score, which then counts up to the task's 10 points.
            session.Until(() => session.Screen.Contains(dialog + "CurrentScore/TextNumber \"10\""), 5f);
            var gold = player.Gold;
            session.Click(dialog + "SliderScrollView/Viewport/Content/Item0/Reward");
            session.Run(1f);
            Assert.Equal(gold + 50, player.Gold);
            Assert.Equal((int)TaskRewardStateTypeDef.Received, themeTasks.GetAwardList(0)[0].State);
            Assert.False(session.Find("TaskPopup(Clone)/RedPoint"));
        }

        [Fact]
        public void ATitleWhoseThemeIsUnlockedIsActivatedWornAndTakenOff()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            TravelToTheSideIsland(session);
            var titles = Module<TitleModule>();
            var player = Module<PlayerModule>();
            var diamond = player.Diamond;
            const string panel = "TitlePanel(Clone)/SafeArea/ImageCondition/";

            // ViceIsland_TitleActivation 1 asks for theme 1, which area 201 (open from the start)
            // unlocks; activating pays 5 diamonds.
            session.Click("MysteryHomePage(Clone)/PanelBG/PanelTop/Head/Progress/Icon");
            session.Until(() => session.Find(panel + "ButtonActivate"), 10f);
            Assert.Contains("TitlePanel(Clone)/SafeArea/ImageRewardBG/TextTitle \"Harbour Master\"", session.Screen);
            session.Click(panel + "ButtonActivate");
            session.Until(() => session.Find(panel + "ButtonWear"), 5f);
            Assert.True(titles.IsTitleActivate(1));
            session.Run(1f);
            Assert.Equal(diamond + 5, player.Diamond);

            session.Click(panel + "ButtonWear");
            session.Until(() => session.Find(panel + "ButtonCancelWear"), 5f);
            Assert.Equal(1, titles.WearTitleNumber);
            Assert.Equal("Assets/Bundles/UI/UICommon/ViceIsland/CopyLevel2.png", titles.GetWearTitleIconPath());

            session.Click(panel + "ButtonCancelWear");
            session.Until(() => session.Find(panel + "ButtonWear"), 5f);
            Assert.Equal(0, titles.WearTitleNumber);
        }

        [Fact]
        public void CollectingPolishMarksTheStatueWhoseMaintenancePaysTheScoreReward()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            TravelToTheSideIsland(session);
            var maintain = Module<MaintainModule>();
            var statue = Goods.GetGoodsByLocation(new Vector2Int(5, 5));
            const string hud = "MysteryHomePage(Clone)/PanelBG/PanelLeftBottom/";
            const string rewardButton = hud + "HomeMaintenanceRewardButton";

            // No points yet: the score button only explains.
            session.Click(rewardButton);
            session.Until(() => session.Find("ArtGoodsMaintainTipsDialog(Clone)"), 10f);
            session.Click("ArtGoodsMaintainTipsDialog(Clone)/SafeArea/ImageBG/ButtonClose");

            // Polish (goods 2100005, type 26) lets one artwork be maintained: the statue is marked.
            Assert.True(EngineLoop.Click(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(5, 3)))));
            session.Until(() => maintain.EntityIsMaintain(statue), 5f);
            Assert.Equal(1, maintain.GetMaintainItemNum());
            // The polish flies to the HUD, which counts it when it lands.
            session.Until(() => session.Screen.Contains(hud + "HomeMaintenanceMaterialButton/TextMaterialCount \"1\""), 5f);
            session.Until(() => session.Find("MaintainArtPopup(Clone)/PanelBG"), 5f);
            session.Click("MaintainArtPopup(Clone)/PanelBG");
            session.Until(() => maintain.GetMaintainPoint() == 10, 5f);
            Assert.Equal(0, maintain.GetMaintainItemNum());
            Assert.False(maintain.EntityIsMaintain(statue));
            session.Until(() => session.Screen.Contains(rewardButton + "/ImageScoreFillBg/TextScore \"2/2\""), 5f);
            Assert.Contains(hud + "HomeMaintenanceMaterialButton/TextMaterialCount \"0\"", session.Screen);

            // The score passes the first goal (2, until the maintenance guide is done): the button
            // drops the reward goods (FunctionConf 1002: coins 2001) on the board and keeps the rest.
            session.Click(rewardButton);
            session.Until(() => Goods.FilterByGoodsId(2001).Count == 1, 5f);
            Assert.Equal(8, maintain.GetMaintainPoint());
            Assert.Equal(10, maintain.GetMaintainPointMax());
        }
    }
}
