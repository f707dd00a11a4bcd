using System;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// Timed events. The config's novice events open at their level and show their
    /// buttons on the HUD, which open the events' panels; merges add the merge contest's points, and the
    /// island event's Start travels to its island.
    /// </summary>
    [Collection("EngineLoop")]
    public class EventTests
    {
        private const string Home = "MainHomePage(Clone)/PanelBG/PanelActivity/ActivityContent(Clone)";

        [Fact]
        public void ANoviceEventOpensAtItsLevelAndItsButtonShowsItsPanel()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var events = Module<ActivityModule>();
            Assert.NotEqual(ActivityStateType.Open, events.ActDic[1].State);
            Assert.False(session.Find(Home));

            // Level 2 is the event's LevelMin; the level's own popups are closed as the player does.
            Module<SceneModule>().AddSceneResources(ResourceType.Exp, 10);
            session.Until(() =>
            {
                UnityEngine.EngineLoop.Click("NewTaskDialog(Clone)/ButtonClose");
                UnityEngine.EngineLoop.Click("LevelUpDialog(Clone)/ButtonClose");
                return session.Find(Home + "/ImageBG") && !session.Find("LevelUpDialog(Clone)")
                    && !session.Find("NewTaskDialog(Clone)");
            }, 30f, "the event's button");
            var act = events.ActDic[1];
            Assert.Equal(ActivityStateType.Open, act.State);
            // The grow fund, the next novice event of level 2, waits for this one to end.
            Assert.NotEqual(ActivityStateType.Open, events.ActDic[101].State);
            Assert.Contains(1, events.GetOpenedActivityIds());
            Assert.Contains(Home + "/ImageBG/NormalContent/ProgressBG/ProgressNum \"0/10\"", session.Screen);

            session.Click(Home + "/ImageBG");
            session.Until(() => session.Find("ActivityPanel(Clone)/SafeArea/ImageBG/Title/Text"), 10f);
            Assert.Contains("ActivityPanel(Clone)/SafeArea/ImageBG/Title/Text \"Merge Contest\"", session.Screen);

            // The event is on this island, so Start tells how it is played instead of travelling.
            session.Click("ActivityPanel(Clone)/SafeArea/ImageBG/MainContainer/Bottom/ButtonContent/StartButton");
            session.Until(() => session.Find("ActivityInfoPanel(Clone)/SafeArea/ImageBG/TextDesc"), 10f);
            Assert.Contains("ActivityInfoPanel(Clone)/SafeArea/ImageBG/TextDesc \"Reach each goal before the time runs out.\"",
                session.Screen);
            Assert.Equal(1, Module<SceneModule>().CurrentSceneId);
        }

        [Fact]
        public void AMergeDuringTheMergeContestAddsItsPoints()
        {
            using var session = LoginAtLevel(2);
            Assert.Contains(Home + "/ImageBG/NormalContent/ProgressBG/ProgressNum \"0/10\"", session.Screen);

            // Three twigs make a plank, worth 2 points (GoodsConf_Goods 1002: Activity 2).
            var twig = Goods.GetGoodsByLocation(new Vector2Int(1, 1));
            Assert.True(UnityEngine.EngineLoop.Drag(ViewOf(twig), TileMarker(new Vector2Int(2, 2))));

            session.Until(() => session.Screen.Contains(Home + "/ImageBG/NormalContent/ProgressBG/ProgressNum \"2/10\""), 10f);
            Assert.Equal(2, Module<ActivityModule>().ActDic[1].CurProgress);
        }

        [Fact]
        public void TheIslandEventsStartTravelsToItsIslandWhereATentFillsItsFirstAward()
        {
            // ActivityConf 2 (type 12, scenes 1 and 4) is the novice event after the merge contest
            // (three days) and the grow fund (seven).
            using var session = LoginAtLevel(2);
            const string panel = "ActivityPanel(Clone)/SafeArea/ImageBG/";
            OpenTheIslandEvent(session);
            session.Click("ActivityContentIsland(Clone)/ImageBG");
            session.Click(panel + "MainContainer/Bottom/ButtonContent/StartButton");
            session.Until(() => session.Find("ActivityHomePage(Clone)/PanelBG/PanelActivity/ActivityContentIsland(Clone)"),
                30f, "the event island");
            Assert.Equal(4, Module<SceneModule>().CurrentSceneId);

            // The camp tent's build costs 5 energy; a tap finishes its 30 s at once (function 3008:
            // 60 s), and its activity value (10) comes out as an elf that fills the first tier.
            var tent = ViewOf(Goods.GetGoodsByLocation(new Vector2Int(2, 2)));
            Assert.True(UnityEngine.EngineLoop.Click(tent));
            session.Click("ActivityBuildPopup(Clone)/PanelBG/ButtonSend");
            session.Run(1f);
            Assert.Equal(95, Module<SceneModule>().CurrentPower);
            Assert.True(UnityEngine.EngineLoop.Click(tent));
            session.Click("ActivityElf(Clone)");
            session.Until(() => session.Find("ActivityAwardPanel(Clone)"), 10f, "the tier's award");
            Close(session, "ActivityAwardPanel(Clone)");
            Assert.Equal(10, Module<ActivityModule>().ActDic[2].CurProgress);

            // The tier's two coins are claimed into a bubble, which drops them on the island.
            session.Click("ActivityContentIsland(Clone)/ImageBG");
            session.Click("TopAward/Item0/NormalContent/ButtonReceive");
            Close(session, panel + "ButtonCloseBG/ButtonClose");
            var coins = Goods.FilterByGoodsId(2001).Count;
            session.Click("Bubble(Clone)/Bubble");
            session.Until(() => Goods.FilterByGoodsId(2001).Count == coins + 2, 10f, "the award's coins");
            Assert.True(Module<ActivityModule>().ActDic[2].RecvProgresses[0]);
        }
    }
}
