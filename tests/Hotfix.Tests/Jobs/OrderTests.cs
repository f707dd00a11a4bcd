using System;
using System.Linq;
using Game.Scenes;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Player;
using UnityEngine;
using Xunit;
using static Hotfix.Tests.Jobs.JobSteps;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// Cooking and delivering the characters' orders, and upgrading heroes with exp
    /// books. Levels, goods and merges come from the developer console's own commands (aexp, ag, mg).
    /// </summary>
    [Collection("EngineLoop")]
    public class OrderTests
    {
        private const string HomePage = "HomeLayer(Clone)/SafeArea/HomePageContainer/MainHomePage(Clone)";
        private const string FoodButton = HomePage + "/PanelBG/PanelRightBottom/ImageVecButtonContent/ButtonFood";
        private const string Page = "TheOrderPanel(Clone)/SafeArea/ImageBG/PageContainer/OrderPage(Clone)/";
        private const string Tip = "TheOrderPanel(Clone)/SafeArea/ImageBG/PageContainer/OrderPage(Clone)/ImageContext/TopPart/ImageBG/Tip/";
        private const int Plank = 1002;
        private const int Coins = 2001;
        private const int Chef = 6101;
        private const int Soup = 7001;
        private const int ExpBook = 8001;

        [Fact]
        public void AMergedChefTakesAnOrderThatIsCookedSpedUpAndDeliveredAsFoodThatOpensIntoCoins()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            Assert.False(session.Find(FoodButton));
            ReachLevel(session, 3);
            session.Until(() => session.Find(FoodButton), 10f, "food button");

            // The start board's three chef's hats merge into the chef, who takes the order the merge opens.
            Gm(session, "mg 3");
            var orders = Module<OrderModule>();
            var order = orders.GetOrderById(1);
            Assert.Equal(Soup, order.Recipe);
            Assert.Equal(Goods.FilterByGoodsId(Chef).Single().EntityId, order.ItemIndex);

            // One tap gathers the board's materials, the planks the soup needs among them.
            Tap(session, Goods.FilterByGoodsId(Plank).First().EntityId);
            session.Until(() => !Goods.FilterByGoodsId(Plank).Any(), 10f, "the planks gathered");
            var planks = Module<MaterialModule>().GetAllMaterials()[Plank];
            session.Click(FoodButton);
            session.Click(Tip + "ButtonMake");
            session.Until(() => orders.GetOrderState(1) == OrderState.Making, 10f, "cooking");
            Assert.Equal(planks - 1, Module<MaterialModule>().GetAllMaterials()[Plank]);

            var player = Module<PlayerModule>();
            var diamond = player.Diamond;
            var price = orders.CalcSpeedPayNumber(1);
            Assert.True(price > 0);
            session.Click(Tip + "ButtonSpeed");
            session.Until(() => orders.GetOrderState(1) == OrderState.Complete, 10f, "speed-up");
            // The price falls as the cooking time runs, so it may have dropped by the click.
            Assert.InRange(diamond - player.Diamond, 1, price);

            session.Click(Tip + "ButtonComplete1");
            session.Until(() => Goods.FilterByGoodsId(Soup).Any(), 10f, "the soup");
            // The slot cools down before the next order.
            Assert.Equal(0, order.Recipe);
            Close(session, "TheOrderPanel(Clone)/SafeArea/ImageBG/ImageCloseBG/ButtonClose");

            var coins = Goods.FilterByGoodsId(Coins).Count();
            Tap(session, Goods.FilterByGoodsId(Soup).Single().EntityId);
            session.Until(() => Goods.FilterByGoodsId(Coins).Count() == coins + 2, 10f, "coins");
            Assert.Empty(Goods.FilterByGoodsId(Soup));
        }

        [Fact]
        public void ADeliveredOrderLeavesThePageEmpty()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            ReachLevel(session, 3);
            Gm(session, "mg 3");
            Tap(session, Goods.FilterByGoodsId(Plank).First().EntityId);
            session.Until(() => !Goods.FilterByGoodsId(Plank).Any(), 10f, "the planks gathered");
            session.Click(FoodButton);
            session.Click(Tip + "ButtonMake");
            session.Click(Tip + "ButtonSpeed");
            session.Click(Tip + "ButtonComplete1");

            // The chef's only order is delivered: the page shows no order and no make button.
            session.Until(() => session.Find(Page + "ImageNone"), 10f, "the empty page");
            Assert.False(session.Find(Tip + "ButtonMake"));
        }

        [Fact]
        public void AnExpBookLevelsTheChefUpRaisesTheCookingLevelAndIsSaved()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            ReachLevel(session, 4);
            Gm(session, "mg 3");
            Gm(session, "ag 8001 1");
            Tap(session, Goods.FilterByGoodsId(ExpBook).Single().EntityId);
            Assert.Equal(1, Module<ExpBookModule>().GetExpBook(ExpBook).GetBookNum());

            session.Click(HomePage + "/PanelBG/PanelRightBottom/ImageHorButtonContent/ButtonHero");
            session.Until(() => session.Screen.Contains("HeroPropertyPanel/Property/Cooking/TextValue \"5\""), 10f, "the chef's properties");
            session.Click("HeroPanel(Clone)/SafeArea/PanelBG/HeroPropertyPanel/Property/ExpSlider/ButtonAdd");
            const string book = "HeroUpgradePanel(Clone)/SafeArea/PanelBG/GridItem/Viewport/Content/Item0/ImageBG";
            session.Until(() => session.Find(book), 10f, "the exp book");
            // The panel listens for the level-up once it has opened.
            session.Run(1f);
            session.Click(book);

            session.Until(() => session.Screen.Contains("UpgradeDialog(Clone)/SafeArea/ImageLevel/TextLevel \"2\""), 10f, "upgrade dialog");
            Assert.Contains("UpgradeDialog(Clone)/SafeArea/Cooking/TextAdd \"+5\"", session.Screen);
            var heroes = Module<HeroModule>();
            // The book's 20 exp and its 10 more for the chef: level 2 (20) and 10 towards level 3.
            Assert.Equal(2, heroes.GetHeroProperty(Chef, NpcPropertyType.Level));
            Assert.Equal(10, heroes.GetHeroProperty(Chef, NpcPropertyType.Exp));
            // The chef's cooking 10 raises the island's cooking to level 1: cooking is 10% faster.
            Assert.Equal(1, heroes.GetPropertyCount(NpcPropertyType.Cooking).Level);
            Assert.Equal(100, heroes.GetAttributeCount(NpcAttributeType.Cooking).AttributeUp);
            Assert.Equal(0, Module<ExpBookModule>().GetExpBook(ExpBook).GetBookNum());

            // The next start gets the chef's level back from the server.
            EngineLoop.Quit();
            session.Until(() => EngineLoop.HasQuit, 30f, "quit");
            EngineLoop.Init();
            new GameObject("Launcher").AddComponent<Launcher>();
            session.LoginAsGuest();
            Assert.Equal(2, Module<HeroModule>().GetHeroProperty(Chef, NpcPropertyType.Level));
            Assert.Equal(1, Module<HeroModule>().GetPropertyCount(NpcPropertyType.Cooking).Level);
        }

        // Levels 2, 3 and 4 take 10, 20 and 35 exp; level 2 opens the first main task's dialog first.
        private static void ReachLevel(GameSession session, int level)
        {
            var exp = new[] { 10, 20, 35 };
            for (var i = 0; i < level - 1; i++)
            {
                Gm(session, "aexp " + exp[i]);
                Close(session, "NewTaskDialog(Clone)/ButtonClose");
                Close(session, "LevelUpDialog(Clone)/ButtonClose");
            }
        }

        // Taps the board view of a goods entity once it is there.
        private static void Tap(GameSession session, ulong entityId)
        {
            GoodsMovement view = null;
            session.Until(() => (view = GameObject.Find("Board/GoodsLayer").GetComponentsInChildren<GoodsMovement>()
                .SingleOrDefault(m => m.EntityId == entityId)) != null, 10f, "the view of goods " + entityId);
            // The player taps it once it has appeared (its content's assets load over some frames).
            session.Run(1f);
            Assert.True(EngineLoop.Click(view.gameObject));
        }
    }
}
