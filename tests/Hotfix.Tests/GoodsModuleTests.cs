using System;
using System.IO;
using System.Linq;
using Clientproto;
using Game;
using Game.Constant;
using Game.Scenes;
using Hotfix.Engine;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The goods board's rules through the real app, modules and entities and the config tables in
    /// StreamingAssets/Config. Every test lays out the same 6 x 6 board (its block (5,5) locked) as
    /// the goods of a scene loaded by the load-scene events, with no scene entity current (scene id
    /// 0), so no stamina, exp or level rule is involved.
    /// </summary>
    [Collection("EngineLoop")]
    public class GoodsModuleTests : IDisposable
    {
        /// <summary>
        /// Each test's app quits, so its modules' listeners do not act in the next test's game.
        /// </summary>
        public void Dispose()
        {
            Program.OnApplicationQuit();
        }

        private const int BoardSceneId = 0;
        private const int BoardSize = 6;
        private const int Twig = 1001;
        private const int Plank = 1002;
        private const int Pebble = 1101;
        private const int TreasureBox = 4001;
        private const int Frame = 5101;
        private const int House = 5102;
        /// <summary>
        /// This is the only locked block; LoadBoard lays out all the others as open.
        /// </summary>
        private static readonly Vector2Int LockedTile = new Vector2Int(5, 5);

        [Fact]
        public void DroppingTheThirdOfThreeEqualGoodsMergesThemIntoTheNextTier()
        {
            // The twigs at (0,0) and (1,0) adjoin the drop tile (2,0), making three equal goods
            // with the dragged one. The pebble must be left untouched.
            var goods = LoadBoard((Twig, 0, 0), (Twig, 1, 0), (Twig, 3, 3), (Pebble, 4, 4));
            var dragged = goods.GetGoodsByLocation(new Vector2Int(3, 3));
            GoodsMergedEventContext merged = null;
            var dispatcher = GameApp.Instance().GetEventDispatcher();
            // The listener is removed in finally, so it cannot catch merges from later tests that
            // share the dispatcher.
            var handle = dispatcher.AddEventListener(e => merged = e.GetContext() as GoodsMergedEventContext,
                (int)EventIdDef.GoodsMerged);
            try
            {
                Drag(dragged, new Vector2Int(3, 3), new Vector2Int(2, 0));
            }
            finally
            {
                dispatcher.RemoveEventListener(handle);
            }

            Assert.Empty(goods.FilterByGoodsId(Twig));
            var plank = Assert.Single(goods.FilterByGoodsId(Plank));
            Assert.Equal(new Vector2Int(2, 0), plank.Location);
            // The plank lands on the drop tile, and all three source tiles read 0, meaning empty.
            Assert.Equal(plank.EntityId, goods.GetGoodsByLocation(new Vector2Int(2, 0)));
            Assert.Equal(0UL, goods.GetGoodsByLocation(new Vector2Int(0, 0)));
            Assert.Equal(0UL, goods.GetGoodsByLocation(new Vector2Int(1, 0)));
            Assert.Equal(0UL, goods.GetGoodsByLocation(new Vector2Int(3, 3)));
            // The dragged entity is gone from the entity manager, not only from the board.
            Assert.Null(HotfixApp.Instance().GetEntityManager()
                .GetEntity(Common.Constant.EntityDef.EntityType.Goods, dragged));
            Assert.Single(goods.FilterByGoodsId(Pebble));

            Assert.NotNull(merged);
            Assert.Equal(3, merged.FromEntities.Count);
            Assert.Contains(dragged, merged.FromEntities);
            Assert.Equal(plank.EntityId, Assert.Single(merged.ToEntities));
        }

        [Fact]
        public void FiveEqualGoodsMergeIntoTwoAndTwoAreNotEnough()
        {
            // Four twigs along row 1 plus the dragged one make five connected twigs once it is
            // dropped at (4,1). Five give two planks and leave no twig.
            var goods = LoadBoard((Twig, 0, 1), (Twig, 1, 1), (Twig, 2, 1), (Twig, 3, 1), (Twig, 0, 4),
                (Pebble, 0, 2), (Pebble, 3, 4));

            Drag(goods.GetGoodsByLocation(new Vector2Int(0, 4)), new Vector2Int(0, 4), new Vector2Int(4, 1));

            Assert.Empty(goods.FilterByGoodsId(Twig));
            var planks = goods.FilterByGoodsId(Plank);
            Assert.Equal(2, planks.Count);
            Assert.Contains(planks, p => p.Location == new Vector2Int(4, 1));

            // Two pebbles side by side stay as they are.
            Drag(goods.GetGoodsByLocation(new Vector2Int(3, 4)), new Vector2Int(3, 4), new Vector2Int(0, 3));
            Assert.Equal(2, goods.FilterByGoodsId(Pebble).Count);
            // The dragged pebble still moves to (0,3), and its old tile is freed.
            Assert.Equal(Pebble, GoodsIdAt(goods, new Vector2Int(0, 3)));
            Assert.Equal(0UL, goods.GetGoodsByLocation(new Vector2Int(3, 4)));
        }

        [Fact]
        public void APlaceIsRefusedOnAnOccupiedOrLockedTile()
        {
            var goods = LoadBoard((Twig, 1, 1), (Pebble, 2, 1));
            var twig = goods.GetGoodsByLocation(new Vector2Int(1, 1));

            // A tile held by the entity being checked counts as free for it.
            Assert.True(goods.PlaceableCheck(new Vector2Int(0, 0), 1, twig));
            Assert.True(goods.PlaceableCheck(new Vector2Int(1, 1), 1, twig));
            Assert.True(goods.PlaceableCheck(new Vector2Int(0, 0), 1, 0));
            Assert.False(goods.PlaceableCheck(new Vector2Int(2, 1), 1, twig));
            // With entity 0 an occupied tile is refused, while the occupant's own id is accepted
            // at (1,1).
            Assert.False(goods.PlaceableCheck(new Vector2Int(1, 1), 1, 0));
            Assert.False(goods.PlaceableCheck(LockedTile, 1, twig));
            // At (4,4), with 2 in place of 1, the check is refused even though (4,4) itself is
            // free.
            Assert.False(goods.PlaceableCheck(new Vector2Int(4, 4), 2, twig));
            // x = BoardSize lies beyond the 0..5 board, so it is refused.
            Assert.False(goods.PlaceableCheck(new Vector2Int(BoardSize, 0), 1, twig));

            // A goods dropped on the locked tile goes back to its own.
            Drag(twig, new Vector2Int(1, 1), LockedTile);
            Assert.Equal(twig, goods.GetGoodsByLocation(new Vector2Int(1, 1)));
            Assert.Equal(0UL, goods.GetGoodsByLocation(LockedTile));
        }

        [Fact]
        public void DroppedGoodsLandOnTheNearestFreeTiles()
        {
            // The twig above the box at (2,2) leaves (1,2), (3,2) and (2,3) free, and the drop
            // fills them in the drop's order: pebble, plank, pebble.
            var goods = LoadBoard((TreasureBox, 2, 2), (Twig, 2, 1));
            var drop = new GoodsDrop(new[] { Pebble, Plank, Pebble });

            Assert.True(goods.DropGoods(new Vector2Int(2, 2), drop));

            // All three goods fit, so the drop queue is emptied and DropGoods gives true.
            Assert.True(drop.IsEmpty());
            Assert.Equal(Pebble, GoodsIdAt(goods, new Vector2Int(1, 2)));
            Assert.Equal(Plank, GoodsIdAt(goods, new Vector2Int(3, 2)));
            Assert.Equal(Pebble, GoodsIdAt(goods, new Vector2Int(2, 3)));
            Assert.Equal(TreasureBox, GoodsIdAt(goods, new Vector2Int(2, 2)));
            Assert.Equal(Twig, GoodsIdAt(goods, new Vector2Int(2, 1)));
        }

        [Fact]
        public void ADropThatDoesNotFitKeepsTheRestQueued()
        {
            // 36 tiles less the locked one and (0,0) give 34 goods, with twig and pebble
            // alternating by the parity of x + y. This leaves (0,0) as the only free tile.
            var layout = Enumerable.Range(0, BoardSize * BoardSize)
                .Select(i => (x: i % BoardSize, y: i / BoardSize))
                .Where(c => new Vector2Int(c.x, c.y) != LockedTile && !(c.x == 0 && c.y == 0))
                .Select(c => (c.x + c.y) % 2 == 0 ? (Twig, c.x, c.y) : (Pebble, c.x, c.y))
                .ToArray();
            var goods = LoadBoard(layout);
            var drop = new GoodsDrop(new[] { Plank, Plank });

            // Only one of the two planks fits, at (0,0). DropGoods gives false and one plank stays
            // queued in the drop.
            Assert.False(goods.DropGoods(new Vector2Int(3, 3), drop));

            Assert.Equal(1, drop.GetDropCount());
            Assert.Equal(Plank, GoodsIdAt(goods, new Vector2Int(0, 0)));
        }

        [Fact]
        public void ABuildingIsCompletedOnlyAfterItsTime()
        {
            var goods = LoadBoard((Frame, 0, 3));
            var network = HotfixApp.Instance().GetNetworkManager();
            // The server clock must be well past 0, where a start time means "not started".
            network.SetStampOffset(1_000_000);
            try
            {
                var frame = EntityAt(goods, new Vector2Int(0, 3));
                // This is false before StartBuild and for the finished house, and true once a
                // build has started, even before its time is up.
                Assert.False(goods.CheckBuildComplete(frame));
                Assert.Equal(EmBuildingStatus.NoCompo, frame.ExportItemBuilding().Status);

                goods.StartBuild(frame);
                Assert.True(goods.CheckBuildComplete(frame));
                // The Interval is 30: at 20 past the start of 1_000_000 the status is still
                // Building, and at 31 past it is Compo.
                Assert.Equal(30, frame.ExportItemBuilding().Interval);
                network.SetStampOffset(1_000_020);
                Assert.Equal(EmBuildingStatus.Building, frame.ExportItemBuilding().Status);
                network.SetStampOffset(1_000_031);
                Assert.Equal(EmBuildingStatus.Compo, frame.ExportItemBuilding().Status);

                GoodsBuildCompleteEventContext built = null;
                var dispatcher = GameApp.Instance().GetEventDispatcher();
                var handle = dispatcher.AddEventListener(
                    e => built = e.GetContext() as GoodsBuildCompleteEventContext, (int)EventIdDef.GoodsBuildCompleted);
                try
                {
                    // BuildComplete puts the house on the frame's tile and reports the old goods
                    // id and the new entity.
                    goods.BuildComplete(frame);
                }
                finally
                {
                    dispatcher.RemoveEventListener(handle);
                }

                var house = EntityAt(goods, new Vector2Int(0, 3));
                Assert.Equal(House, house.GetIntProperty(Common.Constant.GoodsProperty.ID));
                Assert.Empty(goods.FilterByGoodsId(Frame));
                Assert.NotNull(built);
                Assert.Equal(Frame, built.PrevGoodsId);
                Assert.Equal(house.EntityId, built.NewGoodsEntityId);
                Assert.False(goods.CheckBuildComplete(house));
            }
            finally
            {
                // The offset is reset in finally because the network manager outlives this test.
                network.ResetStampOffset();
            }
        }

        [Fact]
        public void TheSnapshotOfTheBoardLoadsBackTheSameGoods()
        {
            var goods = LoadBoard((Twig, 0, 0), (Twig, 1, 0), (Twig, 3, 3), (Frame, 0, 3));
            Drag(goods.GetGoodsByLocation(new Vector2Int(3, 3)), new Vector2Int(3, 3), new Vector2Int(2, 0));

            // What the SetData snapshot sends: one item per goods, exported from its entity.
            var saved = goods.GetAllGoods()
                .Select(id => HotfixApp.Instance().GetEntityManager()
                    .GetEntity<GoodsEntity>(Common.Constant.EntityDef.EntityType.Goods, id))
                .Select(Common.Utils.GoodsUtils.ExportServerDataFromGoodsEntity)
                .ToList();
            // The three twigs merged into one plank, so only the plank and the frame are saved.
            Assert.Equal(2, saved.Count);

            // Loading removes the scene's earlier goods, so only the saved items come back and
            // (0,0) stays empty.
            var reloaded = LoadBoard(saved.ToArray());
            Assert.Equal(Plank, GoodsIdAt(reloaded, new Vector2Int(2, 0)));
            Assert.Equal(Frame, GoodsIdAt(reloaded, new Vector2Int(0, 3)));
            Assert.Equal(0UL, reloaded.GetGoodsByLocation(new Vector2Int(0, 0)));
        }

        private static GoodsModule LoadBoard(params (int goodsId, int x, int y)[] layout)
        {
            // Positions go into PosList as "x_y" strings, the form the scene data carries.
            return LoadBoard(layout.Select(g => new Item { Id = g.goodsId, PosList = { $"{g.x}_{g.y}" } })
                .ToArray());
        }

        /// <summary>
        /// Starts the app once, then loads the board afresh with these goods, as the scene data of
        /// EnterSceneReq brings them.
        /// </summary>
        private static GoodsModule LoadBoard(params Item[] items)
        {
            EnsureAppStarted();
            var modules = HotfixApp.Instance().GetModuleManager();
            modules.GetModule<SceneModule>().SetCurrentScene(BoardSceneId);
            var goods = modules.GetModule<GoodsModule>();
            // Goods left in this scene by an earlier load are removed, so the count check below
            // sees only these items.
            goods.RemoveSceneGoods(BoardSceneId);

            var scene = new Clientproto.Scene { SceneId = BoardSceneId };
            for (var x = 0; x < BoardSize; x++)
            {
                for (var y = 0; y < BoardSize; y++)
                {
                    scene.BlockList.Add(new Clientproto.Block
                    {
                        Pos = new Position { PosX = x, PosY = y },
                        State = new Vector2Int(x, y) == LockedTile ? (int)BlockState.Lock : (int)BlockState.Open
                    });
                }
            }

            scene.ItemList.AddRange(items);

            var context = new LoadSceneContext(true, true, scene);
            var dispatcher = GameApp.Instance().GetEventDispatcher();
            // Both load events are dispatched, priority 10 before 20, and the goods count is
            // checked only after both.
            dispatcher.DispatchEvent((int)EventIdDef.LoadScenePriority10, context);
            dispatcher.DispatchEvent((int)EventIdDef.LoadScenePriority20, context);
            Assert.Equal(items.Length, goods.GetAllGoods().Count);
            return goods;
        }

        private static void EnsureAppStarted()
        {
            // A module manager shows the app has already started, so it is not started twice.
            if (HotfixApp.Instance().GetModuleManager() != null)
            {
                return;
            }

            // A unique temporary data folder is set only when none is given. Runs then do not
            // share saved data, while an explicit setting still wins.
            if (Environment.GetEnvironmentVariable("HOTFIX_DATA_DIR") == null)
            {
                Environment.SetEnvironmentVariable("HOTFIX_DATA_DIR",
                    Path.Combine(Path.GetTempPath(), "hotfix-goods-tests-" + Guid.NewGuid().ToString("N")));
            }

            EngineLoop.Init();
            var start = HotfixApp.Instance().Start();
            // The start loads through real asynchronous work, so the loop waits for it in real time.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // The loop waits up to 30 s, and the assert below fails the test if the start never
            // completes.
            while (!start.GetAwaiter().IsCompleted && watch.Elapsed.TotalSeconds < 30)
            {
                EngineLoop.Step();
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(start.GetAwaiter().IsCompleted);
        }

        /// <summary>
        /// The drag the goods movement reports: it starts over one tile, comes over another and is
        /// let go there.
        /// </summary>
        private static void Drag(ulong entityId, Vector2Int from, Vector2Int to)
        {
            var dispatcher = GameApp.Instance().GetEventDispatcher();
            // Begin carries the start tile, Moving the target tile, and End only the entity id.
            dispatcher.DispatchEvent((int)EventIdDef.GoodsViewMovingBegin, new GoodsViewMovingContext(entityId, from));
            dispatcher.DispatchEvent((int)EventIdDef.GoodsViewMoving, new GoodsViewMovingContext(entityId, to));
            dispatcher.DispatchEvent((int)EventIdDef.GoodsViewMovingEnd, entityId);
        }

        private static GoodsEntity EntityAt(GoodsModule goods, Vector2Int location)
        {
            var entity = HotfixApp.Instance().GetEntityManager().GetEntity<GoodsEntity>(
                Common.Constant.EntityDef.EntityType.Goods, goods.GetGoodsByLocation(location));
            Assert.NotNull(entity);
            return entity;
        }

        private static int GoodsIdAt(GoodsModule goods, Vector2Int location)
        {
            return EntityAt(goods, location).GetIntProperty(Common.Constant.GoodsProperty.ID);
        }
    }
}
