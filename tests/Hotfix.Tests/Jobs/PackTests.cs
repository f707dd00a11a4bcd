using System;
using System.Linq;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    [Collection("EngineLoop")]
    public class PackTests
    {
        private const string Home = "MainHomePage(Clone)/PanelBG/";

        /// <summary>
        /// Logs in and brings the player to the level (the exp the board would give, one level at a
        /// time), closing each level's popups as the player does.
        /// </summary>
        [Fact]
        public void AWorkerIsBoughtWithRealMoneyOnlyWhenTheStorePays()
        {
            using var session = LoginAtLevel(3);
            var scene = Module<SceneModule>();
            var diamond = Module<PlayerModule>().Diamond;
            session.Click(Home + "PanelTop/ResourcesWorker/Progress/Add");
            session.Until(() => session.Find("WorkerPanel(Clone)/SafeArea/PanelBG/PanelBuy"), 10f);

            BuyUnpaidThenPaid(session, "WorkerPanel(Clone)/SafeArea/PanelBG/PanelBuy/ButtonBuy",
                () => scene.CurrentScene.ContainsBuyWorker(out _));
            // The bought worker comes with the pack's diamonds.
            Assert.Equal(diamond + 10, Module<PlayerModule>().Diamond);
        }

        [Fact]
        public void NoAdsIsBoughtWithRealMoneyOnlyWhenTheStorePays()
        {
            using var session = LoginAtLevel(5);
            var player = Module<PlayerModule>();
            session.Click(Home + "PanelTop/ButtonContent/ButtonNoAds");
            session.Until(() => session.Find("NoAdsPanel(Clone)/SafeArea/PanelBG/PanelBuy"), 10f);

            BuyUnpaidThenPaid(session, "NoAdsPanel(Clone)/SafeArea/PanelBG/PanelBuy/ButtonBuy",
                () => player.HasBuyNoAds(out _));
            // The panel turns to the countdown of the ad-free week.
            session.Until(() => session.Find("NoAdsPanel(Clone)/SafeArea/PanelBG/PanelTime"), 10f);
        }

        [Fact]
        public void AnOrderPaidButNotShippedShipsOnTheNextEntryOfItsIsland()
        {
            using var session = LoginAtLevel(5);
            var scene = Module<SceneModule>();
            var pay = Module<PayModule>();
            const string goTo = "PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonGoTo";
            const string travel = "TravelDialog(Clone)/SafeArea/ScrollView/Viewport/Content/";

            // The game's own debug switch: the store pays, then the shipping fails.
            pay.SetTestCase(5);
            StandInStore.PayNextPurchase = true;
            session.Click(Home + "PanelTop/ResourcesWorker/Progress/Add");
            session.Click("WorkerPanel(Clone)/SafeArea/PanelBG/PanelBuy/ButtonBuy");
            session.Until(() => session.Screen.Contains("MessageDialog(Clone)/PanelBG/ImageContent/TextContent \"The purchase could not be delivered."), 20f);
            Assert.False(scene.CurrentScene.ContainsBuyWorker(out _));
            Assert.Empty(pay.GetPaidGift());
            pay.SetTestCase(0);
            session.Click("MessageDialog(Clone)/PanelBG/ButtonGreen");
            session.Click("WorkerPanel(Clone)/SafeArea/PanelBG/ButtonClose");
            session.Until(() => !session.Find("WorkerPanel(Clone)"), 10f);
            session.Run(1f);

            // The home island's worker pack waits on the side island ...
            session.Click("MainHomePage(Clone)/" + goTo);
            session.Click(travel + "TravelItem2/Button");
            session.Until(() => scene.CurrentSceneId == 2 && session.Find("MysteryHomePage(Clone)"), 30f, "side island");
            session.Run(2f);
            Assert.DoesNotContain(pay.GetPaidGift(), g => g.Shipped);

            // ... and ships on the way back home.
            session.Click("MysteryHomePage(Clone)/" + goTo);
            session.Click(travel + "TravelItem1/Button");
            session.Until(() => scene.CurrentSceneId == 1 && scene.CurrentScene.ContainsBuyWorker(out _), 30f, "shipped at home");
            session.Until(() => pay.GetPaidGift().Count == 1 && pay.GetPaidGift().Count(g => g.Shipped) == 1, 10f);
        }

        [Fact]
        public void TheDailyGiftPackIsBoughtWithRealMoneyOnlyWhenTheStorePays()
        {
            using var session = LoginAtLevel(2);
            var player = Module<PlayerModule>();
            var diamond = player.Diamond;
            var gold = player.Gold;
            session.Click(Home + "PanelGift/DailyGiftContent/ImageBG");
            session.Until(() => session.Find("DailyGiftWindow(Clone)"), 10f);

            BuyUnpaidThenPaid(session, "DailyGiftWindow(Clone)/SafeArea/SnapView/Viewport/Content/GiftPage1(Clone)/ImageBG/ReceiveButton",
                () => player.Diamond == diamond + 100 && player.Gold == gold + 500);
            // Bought once a day: the pack leaves the home island.
            var daily = Module<Game.Modules.TimeLimitGift.DailyGiftModule>();
            session.Until(() => !daily.DailyGiftAvailable(), 10f);
            session.Until(() => !session.Find(Home + "PanelGift/DailyGiftContent"), 10f);
        }

        /// <summary>
        /// A pack's activity energy is the event's own energy, not the island's.
        /// </summary>
        [Fact]
        public void APacksActivityEnergyRewardIsTheActivityEnergyResource()
        {
            Assert.Equal(ResourceType.ActivityPower, new Reward((int)RewardTypeDef.ActivityPower, 0, 5).GetResourceType());
            Assert.Equal(ResourceType.Power, new Reward((int)RewardTypeDef.Power, 0, 5).GetResourceType());
        }

        [Fact]
        public void ReachingLevelSixOffersATimeLimitedPackBoughtOnlyWhenTheStorePays()
        {
            using var session = LoginAtLevel(6, false);
            var player = Module<PlayerModule>();
            var gifts = Module<Game.Modules.TimeLimitGift.TimeLimitGiftModule>();
            var diamond = player.Diamond;
            // GiftTriggers: level 6 opens gift 1 for an hour; its window pops up and its button
            // waits on the HUD.
            session.Until(() => session.Find("TimeLimitGifWindow1(Clone)/SafeArea/GiftPage/ImageBG/ReceiveButton"), 10f);
            Assert.Equal(Game.Modules.TimeLimitGift.GiftState.Open, gifts.GetGiftState(1));
            Assert.True(session.Find(Home + "PanelGift/ScrollView/Viewport/ObjectGroup/TimeLimitGiftContent(Clone)"));

            BuyUnpaidThenPaid(session, "TimeLimitGifWindow1(Clone)/SafeArea/GiftPage/ImageBG/ReceiveButton",
                () => player.Diamond == diamond + 50);
            session.Click("TimeLimitGifWindow1(Clone)/SafeArea/GiftPage/ImageBG/ButtonClose");
            session.Until(() => !session.Find("TimeLimitGifWindow1(Clone)"), 10f);
        }

        [Fact]
        public void TheEnergyShopGivesTheNewPlayerItsFreeGiftThenSellsEnergyForCoinsAndGivesItForAnAd()
        {
            using var session = LoginAtLevel(3);
            var scene = Module<SceneModule>();
            var player = Module<PlayerModule>();
            const string items = "ManualShopPanel(Clone)/SafeArea/ImageBG/PageContainer/ShopPage/Scroll View/Viewport/ObjectGroup/";
            var gold = player.Gold;

            // Out of energy, felling the oak opens the new player's shop: its free gift only, 20 and 10 more.
            Gm(session, "sup " + scene.CurrentPower);
            Assert.True(EngineLoop.Click(ViewOf(Goods.GetGoodsByLocation(new Vector2Int(5, 4)))));
            session.Click("FellingTreePopup(Clone)/PanelBG/ButtonFelling");
            session.Click(items + "Item0/GiftContent(Clone)/NormalContent/PurchaseButton");
            session.Until(() => scene.CurrentPower == 30, 10f);
            Assert.Equal(gold, player.Gold);
            Assert.Equal(ManualShopStateType.Normal, Module<ManualShopModule>().GetShopState());
            session.Until(() => session.Find(items + "Item1/GiftContent(Clone)/NormalContent/PurchaseButton"), 10f);
            var power = scene.CurrentPower;

            // The energy gift: 50 energy and 10 more for 10 coins (SpiritConf_Spirit).
            session.Click(items + "Item1/GiftContent(Clone)/NormalContent/PurchaseButton");
            session.Until(() => scene.CurrentPower == power + 60, 10f);
            Assert.Equal(gold - 10, player.Gold);

            // From level 3 a rewarded ad (the MAX stand-in) gives 20 energy.
            session.Click(items + "Item0/AdvertiseContent(Clone)/NormalContent/PurchaseButton");
            session.Until(() => scene.CurrentPower == power + 80, 10f);
            Assert.Equal(1, player.PlayAdCount);
        }

        [Fact]
        public void TheGrowFundIsBoughtWithRealMoneyOnlyWhenTheStorePaysAndItsTiersAreClaimed()
        {
            // ActivityConf: the grow fund is the novice event after the merge contest (level 2, three
            // days); its icon is on the home HUD.
            using var session = LoginAtLevel(2);
            EndNoviceEvent(session, "ActivityContent(Clone)/ImageBG", "ActivityPanel(Clone)/SafeArea/ImageBG/ButtonCloseBG/ButtonClose", 3, 101);
            var activity = Module<Game.Modules.Activity.ActivityModule>();
            var scene = Module<SceneModule>();
            session.Until(() => session.Find("ActivityContentGrowFund(Clone)/ImageBG"), 10f);
            session.Click("ActivityContentGrowFund(Clone)/ImageBG");
            const string panel = "ActivityGrowFundPanel(Clone)/SafeArea/ImageBG/";
            session.Until(() => session.Find(panel + "ImageIcon/ButtonBuy"), 10f);

            BuyUnpaidThenPaid(session, panel + "ImageIcon/ButtonBuy", () => activity.CheckGrowFundHasBuy(101));

            // The level-1 tier gives its 50 energy; the level-8 tier waits for its level.
            var power = scene.CurrentPower;
            const string tiers = panel + "HorizontalScrollView/Viewport/Content/";
            session.Click(tiers + "Item0/ImageIcon/Button");
            session.Until(() => activity.CheckGrowFundHasRecv(101, 0), 10f);
            Assert.Equal(power + 50, scene.CurrentPower);
            Assert.Contains(tiers + "Item1/ImageIcon/OverButton/OverRecvText/OverLackLevelTextDesc \"Level too low\"", session.Screen);
            Assert.False(activity.CheckGrowFundHasRecv(101, 1));
        }
    }
}
