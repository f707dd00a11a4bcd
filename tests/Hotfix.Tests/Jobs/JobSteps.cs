using System;
using System.Linq;
using Game.Scenes;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.GM;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// The steps the job tests share: the app's modules, the developer console, closing dialogs,
    /// the goods views on the board and paying in the store.
    /// </summary>
    public static class JobSteps
    {
        public static T Module<T>() where T : Engine.Module.ModuleBase
        {
            return Singleton<Engine.HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }

        public static GoodsModule Goods => Module<GoodsModule>();

        public static void Gm(GameSession session, string command)
        {
            Assert.True(Module<GMModule>().ExecCommand(command), command);
            session.Run(1f);
        }

        // Novice events open one after another. The HUD button's countdown ticks once, a second after
        // it is shown; once the event's days have passed, a tap on the button refreshes it, which ends
        // the event and opens the next (unless a tick of its own already did). The tapped event's
        // panel is closed.
        public static void EndNoviceEvent(GameSession session, string hudButton, string panelClose, int days, int nextId)
        {
            session.Run(1f);
            Gm(session, "aod " + days);
            EngineLoop.Click(hudButton);
            session.Until(() => Module<ActivityModule>().ActDic[nextId].State == ActivityStateType.Open, 10f,
                "the next novice event");
            session.Run(1f);
            Close(session, panelClose);
        }

        // The island event follows the merge contest (three days) and the grow fund (seven), whose
        // unpaid end shows its panel once more.
        public static void OpenTheIslandEvent(GameSession session)
        {
            const string panel = "ActivityPanel(Clone)/SafeArea/ImageBG/";
            EndNoviceEvent(session, "PanelActivity/ActivityContent(Clone)/ImageBG", panel + "ButtonCloseBG/ButtonClose", 3, 101);
            EndNoviceEvent(session, "ActivityContentGrowFund(Clone)/ImageBG",
                "ActivityGrowFundPanel(Clone)/SafeArea/ImageBG/ButtonCloseBG/ButtonClose", 7, 2);
            session.Until(() => session.Screen.Contains(panel + "Title/Text \"Grow Fund\""), 10f, "the grow fund's end");
            Close(session, panel + "ButtonCloseBG/ButtonClose");
        }

        // Clicks the close button until the dialog is gone (dialogs ignore it while they open).
        public static void Close(GameSession session, string button)
        {
            session.Until(() => !session.Find(button) || (EngineLoop.Click(button) && Gone(session, button)), 20f, "close " + button);
        }

        public static bool Gone(GameSession session, string path)
        {
            session.Run(0.5f);
            return !session.Find(path);
        }

        public static Transform GoodsLayer => GameObject.Find("Board/GoodsLayer").transform;

        /// <summary>
        /// The board view of a goods entity: the Goods(Clone) whose movement carries its id.
        /// </summary>
        public static GameObject ViewOf(ulong entityId)
        {
            return GoodsLayer.GetComponentsInChildren<GoodsMovement>()
                .Single(m => m.EntityId == entityId).gameObject;
        }

        public static GameObject ViewOf(GoodsEntity goods)
        {
            return ViewOf(goods.EntityId);
        }

        /// <summary>
        /// An empty object standing on a tile of the goods layer, where a drag can end.
        /// </summary>
        public static GameObject TileMarker(Vector2Int location)
        {
            var marker = new GameObject("TileMarker");
            marker.transform.SetParent(GoodsLayer, false);
            marker.transform.localPosition = TilesUtils.GetTileOrigin(location);
            return marker;
        }

        /// <summary>
        /// The Meadow asks for the chef (FogConf_Fog UnlockNpc): the start board's three chef's hats
        /// merge into him.
        /// </summary>
        public static void MergeTheChef(GameSession session)
        {
            Assert.True(EngineLoop.Drag(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(0, 6))),
                TileMarker(new Vector2Int(3, 6))));
            session.Until(() => Goods.FilterByGoodsId(6101).Count == 1, 10f, "the chef");
        }

        /// <summary>
        /// Plays up to level 5, where travel and the side island open, and travels there.
        /// </summary>
        public static void TravelToTheSideIsland(GameSession session)
        {
            var scene = Module<SceneModule>();
            // Uideblocking 107 and SceneConf_Scene: travel and the side island open at level 5.
            scene.AddSceneResources(ResourceType.Exp, 120);
            session.Until(() => scene.CurrentLevel == 5, 5f);
            session.Click("MainHomePage(Clone)/PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonGoTo");
            session.Click("TravelDialog(Clone)/SafeArea/ScrollView/Viewport/Content/TravelItem2/Button");
            session.Until(() => session.Find("MysteryHomePage(Clone)"), 30f, "side island");
            session.Run(1f);
        }

        /// <summary>
        /// Clicks an IAP buy button while the store stand-in answers unpaid: the failure is shown
        /// and nothing ships. Then the test itself lets the store pay, and the order ships.
        /// </summary>
        public static void BuyUnpaidThenPaid(GameSession session, string buyButton, Func<bool> shipped)
        {
            var pay = Module<PayModule>();
            session.Click(buyButton);
            session.Until(() => session.Screen.Contains("MessageDialog(Clone)/PanelBG/ImageContent/TextContent \"The purchase failed: PaymentDeclined"), 20f);
            Assert.False(shipped());
            Assert.DoesNotContain(pay.GetPaidGift(), g => g.Shipped);
            session.Click("MessageDialog(Clone)/PanelBG/ButtonGreen");
            session.Until(() => !session.Find("MessageDialog(Clone)"), 10f);

            StandInStore.PayNextPurchase = true;
            session.Click(buyButton);
            session.Until(shipped, 20f);
            Assert.Contains(pay.GetPaidGift(), g => g.Shipped);
            Assert.Empty(StandInStore.pendingPurchases);
        }

        public static GameSession LoginAtLevel(int level, bool closeGiftPacks = true)
        {
            // One level at a time, as play brings them: each level's unlocks fire on reaching it, and
            // the level's popups (a new main task, a gift pack, the level-up dialog, which takes its
            // close click after two seconds) are closed as the player does.
            var session = new GameSession();
            session.LoginAsGuest();
            var scene = Module<SceneModule>();
            while (scene.CurrentLevel < level)
            {
                scene.AddSceneResources(ResourceType.Exp,
                    Common.Utils.LevelUtils.GetExpMax(1, scene.CurrentLevel) - scene.CurrentExp);
                var levelUpShown = false;
                session.Until(() =>
                {
                    UnityEngine.EngineLoop.Click("NewTaskDialog(Clone)/ButtonClose");
                    if (closeGiftPacks)
                    {
                        UnityEngine.EngineLoop.Click("TimeLimitGifWindow1(Clone)/SafeArea/GiftPage/ImageBG/ButtonClose");
                    }
                    levelUpShown |= UnityEngine.EngineLoop.Click("LevelUpDialog(Clone)/ButtonClose");
                    session.Run(0.5f);
                    return levelUpShown && !session.Find("NewTaskDialog(Clone)") && !session.Find("LevelUpDialog(Clone)");
                }, 30f, "close the level's popups");
            }
            session.Run(1f);
            return session;
        }
    }
}
