using System;
using System.Linq;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Spirit;
using Xunit;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// Jobs 14, 15 and 16: balloon packages, spirits and unlimited energy.
    /// </summary>
    [Collection("EngineLoop")]
    public class SpiritTests
    {
        private const string AdDialog = "SpiritAdvertising(Clone)/SafeArea/ImageBG/HorizontalScrollView/Viewport/Content/";

        private static T Module<T>() where T : Engine.Module.ModuleBase
        {
            return Singleton<Engine.HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }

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
            session.Until(() => session.Find("SpiritItem(Clone)/EFF_XiaoJingLing_Z(Clone)"), 10f);
            Assert.Equal(3, spirits.Count);
            var ad = spirits.Single(s => s.IsAdvertisingSpirit);
            var before = spirits.Where(s => !s.IsAdvertisingSpirit).ToDictionary(s => s, s => OnBoard(s.GoodsItems[0].GoodsId));

            session.Click("SpiritItem(Clone)/EFF_XiaoJingLing_H(Clone)");
            session.Until(() => before.Keys.Any(s => s.IsComplete), 5f);
            var caught = before.Keys.Single(s => s.IsComplete);
            Assert.Equal(before[caught] + 1, OnBoard(caught.GoodsItems[0].GoodsId));

            // The ad spirit offers its 3 goods; the one chosen drops after the rewarded ad.
            session.Click("SpiritItem(Clone)/EFF_XiaoJingLing_Z(Clone)");
            session.Until(() => session.Find(AdDialog + "Item2/ButtonView"), 10f);
            var chosen = ad.GoodsItems[1];
            var onBoard = OnBoard(chosen.GoodsId);
            session.Run(1f);
            session.Click(AdDialog + "Item1/ButtonView");

            session.Until(() => ad.IsComplete, 10f);
            Assert.False(session.Find("SpiritAdvertising(Clone)"));
            Assert.Equal(onBoard + chosen.GoodsCount, OnBoard(chosen.GoodsId));
            Assert.Equal(1, Module<PlayerModule>().GetPlayAdSpiritCount(1));
        }
    }
}
