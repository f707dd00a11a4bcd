using System;
using System.Linq;
using Game.Scenes;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// The goods on the home island's board, through their views as a player
    /// taps and drags them, and the HUD's shovel and sell tools dragged onto them. The start board is the start area's InitialItem goods (FogConf_Tile.json).
    /// </summary>
    [Collection("EngineLoop")]
    public class BoardTests
    {
        /// <summary>
        /// These are goods ids as the configs give them; the GM commands below add goods by the
        /// same numbers.
        /// </summary>
        private const int Twig = 1001;
        private const int Plank = 1002;
        private const int Pebble = 1101;
        private const int Sprout = 1201;
        private const int Coins = 2001;
        private const int Diamond = 2101;
        private const int Ore = 3301;
        private const int Cabbage = 3401;

        [Fact]
        public void DraggingATwigNextToTheOtherTwoMergesTheThreeIntoAPlank()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            // On the start board, (1,1) holds one of three twigs.
            var twig = Goods.GetGoodsByLocation(new Vector2Int(1, 1));

            // The twig is dropped on (2,2), next to the other two twigs, so all three merge there.
            Assert.True(EngineLoop.Drag(ViewOf(twig), TileMarker(new Vector2Int(2, 2))));
            session.Run(1f);

            Assert.Empty(Goods.FilterByGoodsId(Twig));
            var planks = Goods.FilterByGoodsId(Plank);
            // The start board already holds one plank, so the merge makes two.
            Assert.Equal(2, planks.Count);
            var plank = Assert.Single(planks, p => p.Location == new Vector2Int(2, 2));
            // The new plank's view sits on the drop tile's origin, not where the dragged twig was.
            Assert.Equal((Vector3)TilesUtils.GetTileOrigin(new Vector2Int(2, 2)), ViewOf(plank.EntityId).transform.localPosition);
            // There is one view per goods entity, so the merged twigs leave no view behind.
            Assert.Equal(Goods.GetAllGoods().Count, GoodsLayer.GetComponentsInChildren<GoodsMovement>().Length);
        }

        [Fact]
        public void FiveTwigsMergeIntoTwoPlanksAndShowTheSuperMergePopup()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            // Two more twigs make five, the count for a super merge.
            Goods.AddSingleGoods(Twig, new Vector2Int(1, 0));
            Goods.AddSingleGoods(Twig, new Vector2Int(2, 0));
            // A second lets the added twigs' views be made before one is dragged.
            session.Run(1f);
            var twig = Goods.GetGoodsByLocation(new Vector2Int(3, 1));

            Assert.True(EngineLoop.Drag(ViewOf(twig), TileMarker(new Vector2Int(0, 1))));
            session.Until(() => session.Screen.Contains("Board/UIObject/SuperMergePopup(Clone)/PanelContent/TextValue \"5\""), 5f);

            Assert.Empty(Goods.FilterByGoodsId(Twig));
            // Five twigs make two planks with none left over; with the plank already there that is
            // three.
            Assert.Equal(3, Goods.FilterByGoodsId(Plank).Count);
        }

        [Fact]
        public void TappingCoinsAndATwigCollectsTheGoldAndTheMaterials()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var player = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<PlayerModule>();
            var gold = player.Gold;
            // The coins at (1,5) are worth 5 gold.
            var coins = Goods.GetGoodsByLocation(new Vector2Int(1, 5));

            var twig = Goods.GetGoodsByLocation(new Vector2Int(1, 1));

            Assert.True(EngineLoop.Click(ViewOf(coins)));
            Assert.True(EngineLoop.Click(ViewOf(twig)));
            session.Run(2f);

            Assert.Equal(gold + 5, player.Gold);
            // An empty tile reads as entity id 0.
            Assert.Equal(0UL, Goods.GetGoodsByLocation(new Vector2Int(1, 5)));
            Assert.DoesNotContain(GoodsLayer.GetComponentsInChildren<GoodsMovement>(), m => m.EntityId == coins);
            // The HUD's gold shows the new total.
            Assert.Contains("ResourcesGold/Progress/Number \"" + (gold + 5) + "\"", session.Screen);
            var materials = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<MaterialModule>().GetAllMaterials();
            // One tap gathers every material on the board: three twigs, a plank (3) and three pebbles.
            Assert.Equal(3, materials[Twig]);
            Assert.Equal(3, materials[Plank]);
            Assert.Equal(3, materials[Pebble]);
            // Gathered goods leave the board.
            Assert.Empty(Goods.FilterByGoodsId(Twig).Concat(Goods.FilterByGoodsId(Plank)).Concat(Goods.FilterByGoodsId(Pebble)));
        }

        [Fact]
        public void AWorkerBuildsTheHutAndDiamondsFinishItNow()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var player = Module<PlayerModule>();
            var scene = Module<SceneModule>();
            var diamonds = player.Diamond;
            var hut = Goods.GetGoodsByLocation(new Vector2Int(3, 4));

            Assert.True(EngineLoop.Click(ViewOf(hut)));
            session.Click("BuildPopup(Clone)/PanelBG/ButtonSend");
            session.Run(1f);

            // One of the two workers is now building, so one is free, shown as 1/2.
            Assert.Equal(1, scene.GetCurrentSceneFreeWorkerCount());
            // A start time above zero marks a build in progress.
            Assert.True(GoodsEntity(hut).GetLongProperty(GoodsProperty.StartTimestamp) > 0);
            // Exactly one countdown popup is over the board, the hut's.
            Assert.Single(session.Screen.Split('\n'), l => l.EndsWith("Board/UIObject/CountdownPopup(Clone)"));
            Assert.Contains("ResourcesWorker/Progress/Number \"1/2\"", session.Screen);

            Assert.True(EngineLoop.Click(ViewOf(hut)));
            session.Click("CompleteImmediately(Clone)/SafeArea/ImageBG/ButtonContent/ButtonComplete");
            session.Run(1f);

            // Only a drop is checked; the price is not fixed here.
            Assert.True(player.Diamond < diamonds);
            // Finishing sets the start time back to 0 and frees the worker.
            Assert.Equal(0L, GoodsEntity(hut).GetLongProperty(GoodsProperty.StartTimestamp));
            Assert.Equal(2, scene.GetCurrentSceneFreeWorkerCount());
            // The hut's 10 exp fill level 1 (0/10).
            Assert.Equal(2, scene.CurrentLevel);
            Assert.False(session.Find("CompleteImmediately(Clone)"));
        }

        [Fact]
        public void FinishingNowWithTooFewDiamondsOpensTheRechargeShop()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var player = Module<PlayerModule>();
            var hut = Goods.GetGoodsByLocation(new Vector2Int(3, 4));
            Assert.True(EngineLoop.Click(ViewOf(hut)));
            session.Click("BuildPopup(Clone)/PanelBG/ButtonSend");
            session.Run(1f);
            // The diamonds are spent elsewhere first.
            Assert.True(player.SubtractionPlayerResources(ResourceType.Diamond, player.Diamond));

            Assert.True(EngineLoop.Click(ViewOf(hut)));
            session.Click("CompleteImmediately(Clone)/SafeArea/ImageBG/ButtonContent/ButtonComplete");
            session.Until(() => session.Find("RechargeShopPanel(Clone)"), 10f, "the recharge shop");
            // The shop opens instead and the build keeps running.
            Assert.True(GoodsEntity(hut).GetLongProperty(GoodsProperty.StartTimestamp) > 0);
        }

        [Fact]
        public void FellingTheOakTreeSpendsEnergyAndItsDropsComeOntoTheBoard()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var scene = Module<SceneModule>();
            var power = scene.CurrentPower;
            var goodsCount = Goods.GetAllGoods().Count;
            var tree = Goods.GetGoodsByLocation(new Vector2Int(5, 4));

            Assert.True(EngineLoop.Click(ViewOf(tree)));
            session.Click("FellingTreePopup(Clone)/PanelBG/ButtonFelling");
            session.Run(1f);

            // Felling costs 5 energy and holds a worker until it is over.
            Assert.Equal(power - 5, scene.CurrentPower);
            Assert.Equal(1, scene.GetCurrentSceneFreeWorkerCount());

            // When the felling time is over, the tree shows its drops.
            session.Until(() => session.Find("Board/UIObject/GoodsShowDropPopup(Clone)"), 30f, "felled");
            session.Run(1f);
            // The worker is free again as soon as the drops show.
            Assert.Equal(2, scene.GetCurrentSceneFreeWorkerCount());
            // This tap brings the drops onto the board.
            Assert.True(EngineLoop.Click(ViewOf(tree)));
            session.Run(1f);

            // The first of its three fellings drops two goods next to it.
            Assert.Equal(goodsCount + 2, Goods.GetAllGoods().Count);
            // DIG_COUNT counts down: three fellings, two left after the first.
            Assert.Equal(2, GoodsEntity(tree).GetIntProperty(GoodsProperty.DIG_COUNT));
            Assert.Equal(Goods.GetAllGoods().Count, GoodsLayer.GetComponentsInChildren<GoodsMovement>().Length);
        }

        [Fact]
        public void OpeningTheTreasureBoxDropsItsThreeRewardsOntoTheBoard()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var goodsCount = Goods.GetAllGoods().Count;
            var box = Goods.GetGoodsByLocation(new Vector2Int(4, 3));

            Assert.True(EngineLoop.Click(ViewOf(box)));
            session.Click("BoxOpenDialog(Clone)/SafeArea/ImageBG/ButtonGreen");
            session.Run(2f);

            // Reward 4001 gives three goods; the emptied box goes.
            Assert.Null(GoodsEntity(box));
            // Worked: the box goes (-1) and its three rewards come (+3).
            Assert.Equal(goodsCount - 1 + 3, Goods.GetAllGoods().Count);
            Assert.Equal(Goods.GetAllGoods().Count, GoodsLayer.GetComponentsInChildren<GoodsMovement>().Length);
            Assert.False(session.Find("BoxOpenDialog(Clone)"));
        }

        [Fact]
        public void ASupplyCrateAndAnAdChestFromADailyAdOpenThemselves()
        {
            using var session = LoginAtLevel(3);
            var coins = Goods.FilterByGoodsId(Coins).Count;
            var diamonds = Goods.FilterByGoodsId(Diamond).Count;
            // The shop's supply crate (ResourcesConf_Box 4101) drops two coins as it lands.
            Gm(session, "ag 4101 1");
            // The crate opens by itself, so no tap is needed; its coins are waited for.
            session.Until(() => Goods.FilterByGoodsId(Coins).Count == coins + 2, 10f, "the crate's coins");
            // Once opened, no crate is left on the board.
            Assert.Empty(Goods.FilterByGoodsId(4101));

            // The third daily ad gives an ad chest in a bubble; it drops two diamonds.
            session.Click("MainHomePage(Clone)/PanelBG/PanelTop/ButtonContent/ButtonAd");
            // Item2 is the third ad of the list, counting from 0.
            session.Click("DailyAdDialog(Clone)/SafeArea/VerticalScrollView/Viewport/Content/Item2/ButtonToFinish");
            session.Until(() => session.Find("Board/UIObject/Bubble(Clone)/Bubble"), 10f, "the bubble");
            Close(session, "DailyAdDialog(Clone)/SafeArea/ButtonClose");
            session.Click("Bubble(Clone)/Bubble");
            session.Until(() => Goods.FilterByGoodsId(Diamond).Count == diamonds + 2, 10f, "the chest's diamonds");
            // The ad chest, 4201, has opened itself too.
            Assert.Empty(Goods.FilterByGoodsId(4201));
        }

        [Fact]
        public void TappingARewardBubbleDropsItsGoodsOntoTheBoard()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var goodsCount = Goods.GetAllGoods().Count;
            // A reward of goods arrives as a bubble over the board, as RewardUtils makes it.
            var bubbles = Module<BubbleModule>();
            // Two goods are given, so the board gains two.
            var bubble = bubbles.CreateBubbleToScene(new[] { Plank, Pebble },
                UIDef.UILevel.GetLocalPositionByScreenCenter("Object"));
            session.Until(() => session.Find("Bubble(Clone)/Bubble"), 10f, "bubble");
            // The bubble is given a second before it is tapped.
            session.Run(1f);

            session.Click("Bubble(Clone)/Bubble");
            session.Run(2f);

            // Once popped, the bubble's data is gone.
            Assert.Null(bubbles.GetBubbleData(bubble));
            Assert.Equal(goodsCount + 2, Goods.GetAllGoods().Count);
            Assert.Equal(Goods.GetAllGoods().Count, GoodsLayer.GetComponentsInChildren<GoodsMovement>().Length);
            // The popped bubble goes (BubbleDropFinish recycles it).
            Assert.False(session.Find("Board/UIObject/Bubble(Clone)"));
        }

        [Fact]
        public void TheShovelDraggedOntoAPlankRemovesItAndTheSellToolSellsATwigOnTheSideIsland()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            const string tools = "PanelBG/PanelRightBottom/ImageHorButtonContent/";
            const string confirm = "SimpleDialog(Clone)/SafeArea/PanelBG/GroupButton/ButtonGreen";
            var plank = new Vector2Int(4, 1);
            // This puts the tile marker on the plank's tile, so once the plank is gone the drag
            // onto the marker below lands on an empty tile.
            TileMarker(plank);

            // The tool is let go where the goods' picture is drawn, as a player points at it.
            Vector2 Picture(Vector2Int location) => ViewOf(Goods.GetGoodsByLocation(location)).transform.Find("Content").position;
            // The drag is retried until it succeeds, as the HUD's tool may not be there at first.
            session.Until(() => EngineLoop.Drag("MainHomePage(Clone)/" + tools + "ButtonShovel", Picture(plank)), 10f, "the shovel drag");
            session.Click(confirm);
            session.Until(() => Goods.GetGoodsByLocation(plank) == 0, 10f, "the plank removed");
            session.Run(1f);
            // The shovel's effect is removed after use.
            Assert.False(session.Find("GoodsLayer/EffShovel(Clone)"));
            // Onto nothing: no confirm, and the shovel goes back.
            session.Drag("MainHomePage(Clone)/" + tools + "ButtonShovel", "GoodsLayer/TileMarker");
            session.Run(1f);
            // With no goods under the shovel, no confirm dialog opens.
            Assert.False(session.Find("SimpleDialog(Clone)"));
            Assert.False(session.Find("GoodsLayer/EffShovel(Clone)"));

            // The side island's twigs sell for a coin (GoodsConf_Goods 1001: ExChange 2_1).
            TravelToTheSideIsland(session);
            // Gold is read after travel, so only the sale is counted.
            var gold = Module<PlayerModule>().Gold;
            var twig = new Vector2Int(1, 1);
            session.Until(() => EngineLoop.Drag("MysteryHomePage(Clone)/" + tools + "ButtonSell", Picture(twig)), 10f, "the sell drag");
            session.Click(confirm);
            session.Until(() => Goods.GetGoodsByLocation(twig) == 0, 10f, "the twig sold");
            // One twig sells for exactly 1 gold.
            Assert.Equal(gold + 1, Module<PlayerModule>().Gold);
        }

        [Fact]
        public void AnOreIsDugForItsPebblesAndARipeCropHarvested()
        {
            using var session = LoginAtLevel(3);
            var scene = Module<SceneModule>();
            Gm(session, "ag 3301 1");
            // The command adds exactly one ore.
            var ore = Goods.FilterByGoodsId(Ore).Single();
            var pebbles = Goods.FilterByGoodsId(Pebble).Count;
            var power = scene.CurrentPower;

            // ResourcesConf_Mine 3301: a dig costs 5 energy and the ore holds three.
            Assert.True(EngineLoop.Click(ViewOf(ore)));
            session.Click("FellingTreePopup(Clone)/PanelBG/ButtonFelling");
            session.Until(() => session.Find("Board/UIObject/GoodsShowDropPopup(Clone)"), 10f, "dug");
            Assert.Equal(power - 5, scene.CurrentPower);
            // The ore holds three digs; after the first, two are left.
            Assert.Equal(2, ore.GetIntProperty(GoodsProperty.DIG_COUNT));
            // The dig's effect plays for two seconds; then a tap drops what it gave.
            session.Run(2.5f);
            Assert.True(EngineLoop.Click(ViewOf(ore)));
            // One dig drops two pebbles.
            session.Until(() => Goods.FilterByGoodsId(Pebble).Count == pebbles + 2, 10f, "the pebbles");

            // A new crop is ripe: a tap harvests its sprout, and it grows again.
            Gm(session, "ag 3401 1");
            var crop = Goods.FilterByGoodsId(Cabbage).Single();
            var sprouts = Goods.FilterByGoodsId(Sprout).Count;
            // The crop is given a second before it is tapped.
            session.Run(1f);
            Assert.True(EngineLoop.Click(ViewOf(crop)));
            session.Until(() => Goods.FilterByGoodsId(Sprout).Count == sprouts + 1, 10f, "the sprout");
            // One harvest is counted, and no drop is left waiting.
            Assert.Equal(1, crop.GetIntProperty(GoodsProperty.HARVESTED_TIMES));
            Assert.True(crop.DropItems == null || crop.DropItems.IsEmpty());
        }

        /// <summary>
        /// The entity is looked up afresh on each call; a removed goods gives null, as the box test
        /// checks.
        /// </summary>
        private static GoodsEntity GoodsEntity(ulong entityId)
        {
            return Singleton<HotfixApp>.Instance().GetEntityManager()
                .GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, entityId);
        }
    }
}
