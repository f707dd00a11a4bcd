using System.Linq;
using Game.Scenes;
using Hotfix.Common.Constant;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// A castle's production and levels, and the exhibition hall. The castle, its
    /// tokens and the hall come onto the board through the developer console (ag).
    /// </summary>
    [Collection("EngineLoop")]
    public class CastleTests
    {
        private const int Coins = 2001;
        private const int Castle = 3101;
        private const int CastleToken = 3201;
        private const int Hall = 9101;
        private const int Foundation = 3501;
        private const int Palace = 3601;

        [Fact]
        public void ACastleProducesCoinsThatATapCollectsAndTokensLevelItUp()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            Gm(session, "ag 3101 1");
            var castle = Goods.FilterByGoodsId(Castle).Single();

            // The first tap offers production; the popup's send button takes a worker and starts it.
            Tap(session, castle.EntityId);
            const string send = "CastleProductPopup(Clone)/PanelBG/ButtonSend";
            session.Until(() => session.Find(send), 10f, "the production popup");
            var power = Module<SceneModule>().CurrentPower;
            session.Click(send);
            session.Until(() => castle.DropItems != null && !castle.DropItems.IsEmpty(), 10f, "production");
            // Production costs the 30 energy the popup shows.
            Assert.Equal(power - 30, Module<SceneModule>().CurrentPower);
            session.Run(4f);

            var coins = Goods.FilterByGoodsId(Coins).Count();
            Tap(session, castle.EntityId);
            session.Until(() => Goods.FilterByGoodsId(Coins).Count() == coins + 2, 10f, "the coins");
            Assert.True(castle.DropItems == null || castle.DropItems.IsEmpty());

            // Two tokens of 5 exp raise it to level 2, whose production gives three coins.
            Gm(session, "ag 3201 2");
            foreach (var token in Goods.FilterByGoodsId(CastleToken).ToList())
            {
                Assert.True(EngineLoop.Drag(ViewOf(token.EntityId), ViewOf(castle.EntityId)));
                session.Until(() => !Goods.FilterByGoodsId(CastleToken).Contains(token), 10f, "the token taken in");
            }

            Assert.Equal(2, castle.GetIntProperty(GoodsProperty.CASTLE_LEVEL, 1));
            const string tips = "CastleLevelUpTipsDialog(Clone)/SafeArea/ImageBG";
            session.Until(() => session.Find(tips), 10f, "the level-up tips");
            Close(session, tips);
            Tap(session, castle.EntityId);
            // The castle still rests: the tap opens the level-up dialog, whose refresh ends the rest
            // (free under the function-14 threshold, as here).
            const string refresh = "CastleUpLevelDialog(Clone)/SafeArea/ImageBG/PanelButtons/ButtonRefresh";
            session.Until(() => session.Find(refresh), 10f, "the level-up dialog");
            // The castle's 300 s rest (its MergeTime) leaves time for the ad (shown from 60 s on).
            Assert.True(session.Find("CastleUpLevelDialog(Clone)/SafeArea/ImageBG/PanelButtons/ButtonAdvance"));
            // Level 2 is the top stage; its production gives three coins.
            Assert.Contains("CastleUpLevelDialog(Clone)/SafeArea/ImageBG/ImageTop/ImageSlider/TextScore \"Max\"", session.Screen);
            Assert.Contains("Content/Item0/ItemIcon/TextNum \"3\"", session.Screen);
            session.Click(refresh);
            session.Until(() => !session.Find(refresh), 10f, "the rest ended");
            Tap(session, castle.EntityId);
            session.Until(() => session.Find(send), 10f, "production offered again");
        }

        [Fact]
        public void FourPalacesOnItsFoundationBuildTheCastle()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            Gm(session, "ag 3501 1");
            Gm(session, "ag 3601 4");
            var foundation = Goods.FilterByGoodsId(Foundation).Single();

            // A tapped palace flies onto the foundation.
            foreach (var palace in Goods.FilterByGoodsId(Palace).ToList())
            {
                Tap(session, palace.EntityId);
                session.Until(() => !Goods.FilterByGoodsId(Palace).Contains(palace), 10f, "the palace placed");
            }

            // The fourth offers the build.
            Assert.Equal(4, foundation.GetIntProperty(GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT));
            session.Click("BuildPopup(Clone)/PanelBG/ButtonSend");
            session.Until(() => Goods.FilterByGoodsId(Castle).Count == 1, 10f, "the castle");
            Assert.Empty(Goods.FilterByGoodsId(Foundation));
            Assert.Equal(2, Module<SceneModule>().GetCurrentSceneFreeWorkerCount());
        }

        [Fact]
        public void AnExhibitOpensTheHallWhoseRoundIsBoughtOffAndWhoseProductsATapCollects()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            Gm(session, "ag 9101 1");
            var hall = Goods.FilterByGoodsId(Hall).Single();
            Assert.Equal(0, hall.GetIntProperty(GoodsProperty.EXHIBITION_LEVEL, 0));

            // The statue on the board is the hall's first exhibit: the hall opens at level 1.
            Gm(session, "ag 9001 1");
            Assert.Equal(1, hall.GetIntProperty(GoodsProperty.EXHIBITION_LEVEL, 0));

            // A tap during the round opens the product dialog: an ad shortens the round, then
            // diamonds finish it.
            Tap(session, hall.EntityId);
            const string ad = "ExhibitionProductDialog(Clone)/SafeArea/ImageBG/PanelButtons/ButtonAdvance";
            session.Until(() => session.Find(ad), 10f, "the ad button");
            session.Click(ad);
            session.Until(() => !session.Find(ad), 20f, "the ad watched");
            // The 60-minute round left takes the 10-minute tier of the ad gears.
            Assert.Equal(3000, hall.GetIntProperty(GoodsProperty.EXHIBITION_INTERNAL, 0));
            Tap(session, hall.EntityId);
            const string speed = "ExhibitionProductDialog(Clone)/SafeArea/ImageBG/PanelButtons/ButtonReward";
            session.Until(() => session.Find(speed), 10f, "the product dialog");
            var player = Module<PlayerModule>();
            var diamond = player.Diamond;
            session.Click(speed);
            session.Until(() => hall.DropItems != null && !hall.DropItems.IsEmpty(), 10f, "the products");
            session.Until(() => session.Find("RewardShowDropPopup(Clone)"), 10f, "the products shown");
            session.Run(1f);
            Assert.True(player.Diamond < diamond);

            // A tap collects them: two coins drop, 50 gold is paid, and the next round starts.
            var coins = Goods.FilterByGoodsId(Coins).Count();
            var gold = player.Gold;
            Tap(session, hall.EntityId);
            session.Until(() => Goods.FilterByGoodsId(Coins).Count() == coins + 2, 10f, "the coins");
            Assert.Equal(gold + 50, player.Gold);
            Assert.True(hall.GetLongProperty(GoodsProperty.EXHIBITION_LAST_RECV_TIME, 0) > 0);
        }

        // Taps the board view of a goods entity once it is there.
        private static void Tap(GameSession session, ulong entityId)
        {
            GoodsMovement view = null;
            session.Until(() => (view = GameObject.Find("Board/GoodsLayer").GetComponentsInChildren<GoodsMovement>()
                .SingleOrDefault(m => m.EntityId == entityId)) != null, 10f, "the view of goods " + entityId);
            Assert.True(EngineLoop.Click(view.gameObject));
            session.Run(1f);
        }
    }
}
