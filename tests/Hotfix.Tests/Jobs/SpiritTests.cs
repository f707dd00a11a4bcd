using System;
using System.Linq;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.BalloonPackage;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Spirit;
using UnityEngine;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// Balloon packages, spirits and unlimited energy.
    /// </summary>
    [Collection("EngineLoop")]
    public class SpiritTests
    {
        /// <summary>
        /// Rows of the ad dialog are appended to this prefix as "ItemN/ButtonView", with N counted
        /// from zero.
        /// </summary>
        private const string AdDialog = "SpiritAdvertising(Clone)/SafeArea/ImageBG/HorizontalScrollView/Viewport/Content/";

        /// <summary>
        /// Counts every item with this goods id on the board. The tests compare counts from before
        /// and after, so goods already on the start board do not matter.
        /// </summary>
        private static int OnBoard(int goodsId)
        {
            return Module<GoodsModule>().FilterByGoodsId(goodsId).Count;
        }

        [Fact]
        public void SpiritsOfLevelFiveDropTheirGoodsAndTheAdSpiritTheChosenOneAfterTheAd()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            // The scene entry finishes after the HUD shows; the spirits' state is loaded then.
            session.Run(2f);
            var scene = Module<SceneModule>();
            scene.AddSceneResources(ResourceType.Exp, 120);
            session.Until(() => scene.CurrentLevel == 5, 5f);

            // ResourcesConf_Elf batch 1 (function 39: 3 spirits) holds the ad spirit.
            var spirits = Module<NewSpiritModule>().GetSpirits();
            // Once the ad spirit's effect is on screen, the spirits are shown, so their count can
            // be asserted.
            session.Until(() => session.Find("SpiritItem(Clone)/EFF_XiaoJingLing_Z(Clone)"), 10f);
            Assert.Equal(3, spirits.Count);
            var ad = spirits.Single(s => s.IsAdvertisingSpirit);
            // Taken before the catch and keyed by spirit, so the caught one can be checked to have
            // grown by exactly one.
            var before = spirits.Where(s => !s.IsAdvertisingSpirit).ToDictionary(s => s, s => OnBoard(s.GoodsItems[0].GoodsId));

            session.Click("SpiritItem(Clone)/EFF_XiaoJingLing_H(Clone)");
            session.Until(() => before.Keys.Any(s => s.IsComplete), 5f);
            // Single fails if the click completed more than one ordinary spirit.
            var caught = before.Keys.Single(s => s.IsComplete);
            Assert.Equal(before[caught] + 1, OnBoard(caught.GoodsItems[0].GoodsId));

            // The ad spirit offers its 3 goods; the one chosen drops after the rewarded ad.
            session.Click("SpiritItem(Clone)/EFF_XiaoJingLing_Z(Clone)");
            // Waiting for Item2, the third row, makes sure all three offers are built before one
            // is clicked.
            session.Until(() => session.Find(AdDialog + "Item2/ButtonView"), 10f);
            // Index 1 is the offer behind the dialog's Item1 row.
            var chosen = ad.GoodsItems[1];
            // Counted before the click, so the drop must add exactly GoodsCount.
            var onBoard = OnBoard(chosen.GoodsId);
            session.Run(1f);
            session.Click(AdDialog + "Item1/ButtonView");

            session.Until(() => ad.IsComplete, 10f);
            Assert.False(session.Find("SpiritAdvertising(Clone)"));
            Assert.Equal(onBoard + chosen.GoodsCount, OnBoard(chosen.GoodsId));
            Assert.Equal(1, Module<PlayerModule>().GetPlayAdSpiritCount(1));
            // The first ad spirit opens its timed gift (PayConf_Gift Trigger 6).
            session.Until(() => session.Find("TimeLimitGifWindow1(Clone)"), 10f, "the spirit's gift");
        }
    
        [Fact]
        public void AMergeIntoABeamOffersOneMoreInABalloonThatDiamondsBuy()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var player = Module<PlayerModule>();
            var diamond = player.Diamond;
            const int plank = 1002;
            const int beam = 1003;
            // The start board's plank at (4,1) and two more make a beam.
            Goods.AddSingleGoods(plank, new Vector2Int(4, 2));
            Goods.AddSingleGoods(plank, new Vector2Int(2, 2));
            session.Run(1f);

            // The dragged plank lands beside the other two, and the three merge into a beam.
            Assert.True(EngineLoop.Drag(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(2, 2))),
                TileMarker(new Vector2Int(3, 2))));
            // The merge's extra beam waits in the balloon package until it is bought.
            session.Click("BalloonPackage(Clone)/Content");
            session.Until(() => session.Find("BalloonPackageDialog(Clone)/SafeArea/ImageBG/ButtonBuy"), 10f);
            // GoodsConf_Goods 1003: BuyQuantity 10, in diamonds while no currency converter runs.
            Assert.Contains("BalloonPackageDialog(Clone)/SafeArea/ImageBG/ButtonBuy/TextNumber \"10\"", session.Screen);
            session.Click("BalloonPackageDialog(Clone)/SafeArea/ImageBG/ButtonBuy");

            session.Until(() => !session.Find("BalloonPackageDialog(Clone)"), 10f);
            Assert.Equal(diamond - 10, player.Diamond);
            // Two beams: the merged one and the bought one.
            Assert.Equal(2, OnBoard(beam));
            // Once bought, the balloon no longer holds the beam.
            Assert.Null(Module<BalloonPackageModule>().GetBallPackage(beam));
        }

        [Fact]
        public void AnUnlimitedEnergyItemIsUsedForItsTimeAndLeavesTheBoard()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var goods = Module<GoodsModule>();
            var scene = Module<SceneModule>();
            const int item = 2301;
            // Fails if the board has no free tile left near the origin.
            Assert.True(goods.FindNearBySpace(Vector2.zero, out var location));
            goods.AddSingleGoods(item, location);
            var entity = goods.FilterByGoodsId(item).Single();
            // Unlimited_Unlimited 2301: 30 minutes, shown on the item's popup.
            session.Until(() => session.Screen.Contains("UnlimitedEnergyPopup(Clone)/PanelBG/TextTime \"30min\""), 10f);

            // Its appearing animation done, a tap asks whether to use it.
            session.Run(1f);
            Assert.True(EngineLoop.Click(ViewOf(entity)));
            session.Click("UseUnlimitedEnergyPopup(Clone)/SafeArea/PanelBG/GroupButton/ButtonGreen");

            session.Until(() => !session.Find("UseUnlimitedEnergyPopup(Clone)"), 10f);
            var now = Singleton<Engine.HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // 30 minutes is 1800 s. The lower bound of 1795 s allows up to 5 s between the use and
            // this check.
            Assert.InRange(scene.UnlimitedPowerExpireTime - now, 30 * 60 - 5, 30 * 60);
            Assert.Empty(goods.FilterByGoodsId(item));
            // Energy is not spent while it lasts.
            var power = scene.CurrentPower;
            // The subtraction reports success although nothing is taken.
            Assert.True(scene.SubtractionResources(ResourceType.Power, 1));
            Assert.Equal(power, scene.CurrentPower);
        }

        [Fact]
        public void WhileUnlimitedEnergyLastsATreeIsFelledWithNoEnergyLeft()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var scene = Module<SceneModule>();
            // Spends exactly the current power, leaving it at zero.
            Assert.True(scene.SubtractionResources(ResourceType.Power, scene.CurrentPower));
            // Without this, felling with zero power would not start.
            Assert.True(scene.AddUnlimitedPowerTime(60));
            var tree = Goods.GetGoodsByLocation(new Vector2Int(5, 4));

            Assert.True(EngineLoop.Click(ViewOf(tree)));
            session.Click("FellingTreePopup(Clone)/PanelBG/ButtonFelling");
            session.Run(1f);

            // The felling started and power stayed at zero.
            Assert.Equal(0, scene.CurrentPower);
            Assert.Equal(1, scene.GetCurrentSceneFreeWorkerCount());
        }
    }
}
