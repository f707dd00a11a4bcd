using System;
using System.Linq;
using Game.Scenes;
using Game.Scenes.Tiles;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.GM;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Pay;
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
    }
}
