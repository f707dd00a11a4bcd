/*
 * Drives the game through a simulated engine loop to check the first guides, story plots, the
 * photo album, the energy arrow and long presses on goods. Each test starts a GameSession, as a
 * new player, a guest or at a given level, then clicks UI paths or drags goods views and polls
 * with session.Until under a time limit before asserting on module state or on session.Screen
 * text. Helpers close queued dialogs, finish the welcome guide, read the goods id on a tile and
 * replay a drag as pointer events on the goods' own view. The "EngineLoop" collection keeps xUnit
 * from running these tests in parallel with the other tests in that collection.
 */
using System;
using System.Linq;
using Game.Scenes;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Plot;
using Hotfix.Game.Modules.Scene;
using Hotfix.Common.Constant;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// The tutorial guide, story plots, the photo album, timed events,
    /// the castle and the exhibition hall.
    /// </summary>
    [Collection("EngineLoop")]
    public class StoryTests
    {
        /// <summary>
        /// This path is used both to tell that the welcome talk is up and to close it.
        /// </summary>
        private const string AwakeTalkButton = "GuideAwakeTalkPanel(Clone)/SafeArea/ImageBG/ImageTipsBG/Button";
        private const string AlbumTwigList =
            "UIRoot/UIRoot2D/UIDialog/PhotoAlbumDialog(Clone)/SafeArea/PanelContainer/Viewport/Content/PhotoGoodsList(Clone)/GridScrollView/Viewport/Content";
        /// <summary>
        /// A goods id; GoodsIdAt results and the album's GetState and GetAwardCount calls are
        /// compared against it.
        /// </summary>
        private const int Plank = 1002;

        [Fact]
        public void TheFirstGuideWelcomesTheNewPlayerAndIsDoneWhenTheTalkIsClosed()
        {
            // No login call here: clicking PlayBtn starts the game as a brand-new player.
            using var session = new GameSession();
            session.Click("SafeArea/PlayBtn");

            // The login and the home page's load come before the talk, hence the 60-second limit.
            session.Until(() => session.Find(AwakeTalkButton), 60f);
            Assert.True(session.Find("HomeLayer(Clone)/SafeArea/HomePageContainer/MainHomePage(Clone)"));
            Assert.Contains("Welcome to your island!", session.Screen);
            var guide = Module<GuideModule>();
            Assert.True(guide.IsGuiding());
            Assert.Equal(1, guide.GetDoingGuideGroup());
            session.Click(AwakeTalkButton);

            // Done once the server has the finished group (the sync's reply) and it leaves the doing list.
            session.Until(() => guide.GuideGroupIsComplete(1) && guide.GetDoingGuideIds().Count == 0, 30f);
            Assert.False(guide.IsGuiding());
            // Gives the talk panel time to close before its absence is checked.
            session.Run(1f);
            Assert.False(session.Find("GuideAwakeTalkPanel(Clone)"));
        }

        [Fact]
        public void MergingTheFirstStonePlaysItsStoryPlotToTheEnd()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            FinishTheFirstGuide(session);

            // Drags the goods on tile (3,3) onto the goods on (2,3), the merge that should start
            // the plot.
            DragGoods(new Vector2Int(3, 3), new Vector2Int(2, 3));

            // The first main task's dialog may come first; the player closes it.
            ClosePopupsUntil(session, () => session.Screen.Contains("A stone! Now we can start building."));
            Assert.Contains("\"Mia\"", session.Screen);
            // Each tap forwards the plot: the talk ends, then the stage clears and the panel closes.
            session.Until(() =>
            {
                // The tap's result is ignored, so a pass with the panel already gone still lets
                // the check below end the loop.
                EngineLoop.Click("PlotPanel(Clone)");
                session.Run(0.5f);
                return !session.Find("PlotPanel(Clone)");
            }, 30f);
            // The plot record under 1 must read 1 and must refuse the same plot again, so the plot
            // is not replayed.
            Assert.Equal(1, Module<PlotModule>().GetPlots(1)[1]);
            Assert.False(Module<PlotModule>().CheckCanAddPlot(1, 1));
        }

        [Fact]
        public void TheAlbumShowsTheFirstPlankAndItsDiscoveryGoldIsClaimedOnce()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            FinishTheFirstGuide(session);
            DragGoods(new Vector2Int(3, 1), new Vector2Int(2, 1));
            // The merge is done once the target tile holds the Plank id.
            session.Until(() => GoodsIdAt(new Vector2Int(2, 1)) == Plank, 30f);
            // The album's HUD button unlocks at level 2 (Uideblocking 105): the player is given the exp.
            Module<SceneModule>().AddSceneResources(ResourceType.Exp, 10);
            // The collection button only shows after the level-up and new-task dialogs have been
            // dismissed.
            ClosePopupsUntil(session, () => session.Find("ImageVecButtonContent/ButtonCollection"));
            var album = Module<PhotoAlbumModule>();
            // The merge made the first plank: its discovery gold is waiting.
            Assert.Equal((int)PhotoAlbumModule.State.Available, album.GetState(Plank));

            session.Click("ImageVecButtonContent/ButtonCollection");
            // The reward effect on Item1 marks the discovery gold as ready to claim.
            session.Until(() => session.Find(AlbumTwigList + "/Item1/AnimArea/EFF_TuJianJiangLi(Clone)"), 30f);
            Assert.Contains("PhotoGoodsList(Clone)/TextName \"Twig\"", session.Screen);
            var player = Module<PlayerModule>();
            var gold = player.Gold;
            session.Click(AlbumTwigList + "/Item1/ItemIcon/ImageBG");

            // Gold must rise by exactly the award count, which the next line pins at 2.
            session.Until(() => player.Gold == gold + album.GetAwardCount(Plank), 30f);
            Assert.Equal(2, album.GetAwardCount(Plank));
            Assert.Equal((int)PhotoAlbumModule.State.Received, album.GetState(Plank));
            session.Run(1f);
            // A second tap after the claim must leave gold at gold + 2, proving the award is paid
            // once.
            session.Click(AlbumTwigList + "/Item1/ItemIcon/ImageBG");
            session.Run(1f);
            Assert.Equal(gold + 2, player.Gold);
        }

        [Fact]
        public void OpeningTheMeadowRunsTheGuideThroughEachKindOfStep()
        {
            // Guide group 2 starts when area 102 opens and plays on the Meadow's goods (FogConf_Tile):
            // a plot, a drag-merge, a goods click, a button click, a collect, a locked grid, a tap anywhere.
            using var session = LoginAtLevel(2);
            // Shown waits up to 10 s for the view, passing its name for the failure message, then
            // runs one more second before the player acts.
            var guide = Module<GuideModule>();
            // Each step's view is shown, and read, before the player acts.
            void Shown(string view)
            {
                session.Until(() => session.Find(view), 10f, view);
                session.Run(1f);
            }

            MergeTheChef(session);
            // The key is granted directly; the key popup's send button is pressed next.
            Module<SceneModule>().AddSceneResources(ResourceType.Key, 1);
            session.Click("KeyPopup(Clone)/PanelBG/ButtonSend");
            Shown("AreaActivePanel(Clone)");
            Close(session, "AreaActivePanel(Clone)");
            // The tap comes first and, through &&, the panel is checked for being gone only when
            // the tap landed.
            session.Until(() => EngineLoop.Click("PlotPanel(Clone)") && Gone(session, "PlotPanel(Clone)"), 30f, "the plot");
            Assert.Equal(2, guide.GetDoingGuideGroup());

            Shown("GuideHollowPopup(Clone)");
            // Drags the goods on (7,6) onto the goods on (7,5); the result on (7,5) must then be
            // 1202.
            Assert.True(EngineLoop.Drag(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(7, 6))),
                ViewOf(Goods.GetGoodsByLocation(new Vector2Int(7, 5)))));
            Shown("GuideCollectGoodsPopup(Clone)");
            Assert.Equal(1202, GoodsIdAt(new Vector2Int(7, 5)));
            // The tap on (9,5) is completed by the green button; afterwards no 4001 goods may stay
            // on that tile.
            Assert.True(EngineLoop.Click(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(9, 5)))));
            Shown("GuideButtonClick(Clone)/SafeArea/ButtonGreen(Clone)");
            session.Click("GuideButtonClick(Clone)/SafeArea/ButtonGreen(Clone)");
            Shown("GuideCollectGoodsPopup(Clone)");
            Assert.Empty(Goods.FilterByGoodsId(4001).Where(g => g.Location == new Vector2Int(9, 5)));
            // Collecting the goods on (8,4) must leave no 1001 goods anywhere on the board.
            Assert.True(EngineLoop.Click(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(8, 4)))));
            Shown("GuideAwakeTalkPanel(Clone)/SafeArea/ImageBG/ImageTipsBG/Button");
            Assert.Empty(Goods.FilterByGoodsId(1001));
            session.Click("GuideAwakeTalkPanel(Clone)/SafeArea/ImageBG/ImageTipsBG/Button");
            Shown("GuideClickAnyPanel(Clone)");
            session.Click("GuideClickAnyPanel(Clone)");
            session.Until(() => guide.GuideGroupIsComplete(2) && guide.GetDoingGuideIds().Count == 0, 30f, "the guide's end");
        }

        [Fact]
        public void TappingATreeWithoutEnergyPointsTheArrowAtTheEnergyButton()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var scene = Module<SceneModule>();
            // Subtracting the whole current power leaves exactly zero energy.
            scene.SubtractionResources(ResourceType.Power, scene.CurrentPower);
            Assert.True(EngineLoop.Click(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(5, 4)))));
            // GuideConf_GuideArrowTips 4 (or 6 for a new shop): an arrow on the energy bar's "+".
            session.Until(() => session.Find("ResourcesPower/Progress/Add/GuideTipsArrow(Clone)"), 10f, "the arrow");
        }

        [Fact]
        public void AGoodsHeldDownShowsItsChainInTheAlbumInfoAndIsNotTapped()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var twig = Goods.GetGoodsByLocation(new Vector2Int(1, 1));

            // The press is held while the callback runs the game for one second, long enough to
            // count as a hold.
            Assert.True(EngineLoop.Press(ViewOf(twig), () => session.Run(1f)));
            session.Until(() => session.Find("PhotoGoodsInfoDialog(Clone)/SafeArea/GoodsInfo"), 10f);
            // The info dialog's chain must list the icon of goods 1002 as its Item1.
            Assert.Contains("/Item1/GoodsItem/ItemIcon/Container/GoodsIcon(Clone)/IconMask/ImageIcon [1002]", session.Screen);
            // A held press is no tap: the twig is not collected.
            Assert.Equal(twig, Goods.GetGoodsByLocation(new Vector2Int(1, 1)));
        }

        /// <summary>
        /// Closes the dialogs that queue up on their own (new task, level up) until the condition holds.
        /// </summary>
        private static void ClosePopupsUntil(GameSession session, Func<bool> done)
        {
            // Each pass taps both close buttons whether or not their dialogs are up, runs 0.2 s
            // and then checks the condition, for up to 60 s.
            session.Until(() =>
            {
                EngineLoop.Click("NewTaskDialog(Clone)/ButtonClose");
                EngineLoop.Click("LevelUpDialog(Clone)/ButtonClose");
                session.Run(0.2f);
                return done();
            }, 60f);
        }

        /// <summary>
        /// A new player's first guide: the welcome talk.
        /// </summary>
        private static void FinishTheFirstGuide(GameSession session)
        {
            var guide = Module<GuideModule>();
            // The talk button is tapped on every pass until the server confirms group 1 and no
            // guide ids are still doing.
            session.Until(() =>
            {
                EngineLoop.Click(AwakeTalkButton);
                return guide.GuideGroupIsComplete(1) && guide.GetDoingGuideIds().Count == 0;
            }, 30f, "the first guide");
        }

        /// <summary>
        /// Resolves the goods id on a tile from its entity's property 201, or 0 when the tile's
        /// guid has no goods entity.
        /// </summary>
        private static int GoodsIdAt(Vector2Int location)
        {
            var guid = Module<GoodsModule>().GetGoodsByLocation(location);
            var entity = Singleton<Engine.HotfixApp>.Instance().GetEntityManager()
                .GetEntity(Common.Constant.EntityDef.EntityType.Goods, guid);
            return entity == null ? 0 : entity.GetIntProperty(201, 0);
        }

        /// <summary>
        /// The player's drag of the goods on one tile onto another tile's goods (every goods view is named
        /// "Goods(Clone)", so they are told apart by their entity).
        /// </summary>
        private static void DragGoods(Vector2Int from, Vector2Int to)
        {
            var goods = Module<GoodsModule>();
            var fromView = GoodsView(goods.GetGoodsByLocation(from));
            var toView = GoodsView(goods.GetGoodsByLocation(to));
            // Drag positions are the views' world positions, used directly as pointer positions.
            Vector2 start = fromView.transform.position, end = toView.transform.position;
            var data = new PointerEventData(EventSystem.current) { position = start, pressPosition = start, dragging = true };
            ExecuteEvents.ExecuteHierarchy(fromView, data, ExecuteEvents.beginDragHandler);
            // Five moves along the line; i = 1 puts the pointer 20% of the way, i = 5 at the
            // target. delta is computed before position is overwritten, so it is the step from the
            // previous point.
            for (var i = 1; i <= 5; i++)
            {
                var p = Vector2.Lerp(start, end, i / 5f);
                data.delta = p - data.position;
                data.position = p;
                ExecuteEvents.ExecuteHierarchy(fromView, data, ExecuteEvents.dragHandler);
            }
            // dragging is cleared before endDrag, as at a real release.
            data.dragging = false;
            ExecuteEvents.ExecuteHierarchy(fromView, data, ExecuteEvents.endDragHandler);
        }

        /// <summary>
        /// Finds the GoodsLayer child whose GoodsMovement carries the entity id, and throws when no
        /// child matches.
        /// </summary>
        private static GameObject GoodsView(ulong entityId)
        {
            var layer = GameObject.Find("Board").transform.Find("GoodsLayer");
            for (var i = 0; i < layer.childCount; i++)
            {
                var movement = layer.GetChild(i).GetComponent<GoodsMovement>();
                if (movement != null && movement.EntityId == entityId)
                {
                    return movement.gameObject;
                }
            }
            throw new InvalidOperationException("no view of goods " + entityId);
        }
    }
}
