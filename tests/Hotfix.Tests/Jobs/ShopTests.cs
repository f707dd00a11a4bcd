using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    [Collection("EngineLoop")]
    public class ShopTests
    {
        private const string Home = "MainHomePage(Clone)/PanelBG/";
        private const string ShopItems = "ShopPanel(Clone)/SafeArea/ImageBG/PageContainer/ShopPage/Scroll View/Viewport/ObjectGroup/";

        /// <summary>
        /// Logs in and plays up to the level where the HUD buttons of these jobs are unlocked: the
        /// exp the board would give, added the way collecting it does.
        /// </summary>
        [Fact]
        public void ShopSellsForCoinsAndDiamondsRefreshesAndSpeedsUpWithAnAd()
        {
            using var session = LoginAtLevel(2);
            var player = Module<PlayerModule>();
            var shop = Module<ShopModule>();
            session.Click(Home + "PanelRightBottom/ButtonShop");
            session.Until(() => session.Find(ShopItems + "Item2/PurchaseButton"), 10f);
            var gold = player.Gold;
            var diamond = player.Diamond;

            // Coins: bought at once.
            session.Click(ShopItems + "Item1/PurchaseButton");
            session.Run(0.5f);
            Assert.Equal(gold - 50, player.Gold);
            Assert.Equal(1, shop.MainShopItemDic[1][102].BuyTimes);

            // Diamonds: through the confirm window.
            session.Click(ShopItems + "Item2/PurchaseButton");
            session.Click("ShopConfirmWindow(Clone)/SafeArea/ImageBG/PurchaseButton");
            session.Run(0.5f);
            Assert.Equal(diamond - 10, player.Diamond);
            Assert.Equal(1, shop.MainShopItemDic[1][103].BuyTimes);

            // A paid refresh restocks the shop for 10 diamonds.
            session.Click("ShopPage/Tip/TipContent/RefreshButton");
            session.Click("ShopRefreshPanel(Clone)/SafeArea/ImageBG/ImageContent/Button");
            session.Run(1.5f);
            Assert.Equal(diamond - 20, player.Diamond);
            Assert.Equal(0, shop.MainShopItemDic[1][103].BuyTimes);

            // A rewarded ad brings the next restock 600 s closer.
            var end = shop.EndRefreshTime;
            session.Click("ShopPage/Tip/TipContent/ButtonAdvance");
            session.Until(() => shop.EndRefreshTime != end, 10f);
            Assert.Equal(end - 600, shop.EndRefreshTime);

            // Closing sends the bought goods to the board in a bubble.
            session.Click("ShopPanel(Clone)/SafeArea/ImageBG/ButtonCloseBG/ButtonClose");
            session.Until(() => !session.Find("ShopPanel(Clone)"), 10f);
            Assert.True(session.Find("Board/UIObject/Bubble(Clone)"));
        }

        [Fact]
        public void TheGoldPlusOpensTheCoinPageWhoseCoinsAreBoughtWithDiamonds()
        {
            using var session = LoginAtLevel(2);
            var player = Module<PlayerModule>();
            session.Click(Home + "PanelTop/ResourcesGold/Progress/Add");
            session.Until(() => session.Find(ShopItems + "Item0/PurchaseButton"), 10f);
            var diamond = player.Diamond;

            // ShopConf_Shop 1: a coin sack for 5 diamonds, through the confirm window.
            session.Click(ShopItems + "Item0/PurchaseButton");
            session.Click("ShopConfirmWindow(Clone)/SafeArea/ImageBG/PurchaseButton");
            session.Run(0.5f);
            Assert.Equal(diamond - 5, player.Diamond);
            Assert.Equal(1, Module<ShopModule>().MainShopItemDic[1][1].BuyTimes);
        }

        [Fact]
        public void DiamondsAreBoughtWithRealMoneyOnlyWhenTheStorePays()
        {
            using var session = LoginAtLevel(2);
            var player = Module<PlayerModule>();
            session.Click(Home + "PanelTop/ResourcesDiamond/Progress/Add");
            session.Until(() => session.Find("RechargeShopPanel(Clone)"), 10f);
            Assert.Contains("\"Pouch of Diamonds\"", session.Screen);
            var diamond = player.Diamond;

            BuyUnpaidThenPaid(session, "RechargeShopPanel(Clone)/SafeArea/ImageBG/PageContainer/ShopPage/Scroll View/Viewport/ObjectGroup/Item0/NormalContent/PurchaseButton",
                () => player.Diamond == diamond + 100);
        }

        [Fact]
        public void WatchingADailyAdCompletesItsTaskAndGivesItsGoods()
        {
            using var session = LoginAtLevel(3);
            session.Click(Home + "PanelTop/ButtonContent/ButtonAd");
            session.Until(() => session.Find("DailyAdDialog(Clone)"), 10f);
            Assert.False(session.Find("Board/UIObject/Bubble(Clone)"));

            // The rewarded ad (the MAX stand-in) plays and rewards: the once-a-day task is done.
            session.Click("DailyAdDialog(Clone)/SafeArea/VerticalScrollView/Viewport/Content/Item0/ButtonToFinish");
            var daily = Module<Game.Modules.Ad.DailyAdModule>();
            session.Until(() => daily.GetSortedDailyAdData().Exists(d => d.Config.Id == 1 && d.IsCompleted), 10f);
            Assert.Equal(1, Module<PlayerModule>().PlayAdCount);
            // Its two twigs wait in a bubble on the board.
            session.Until(() => session.Find("Board/UIObject/Bubble(Clone)"), 10f);
        }
    }
}
