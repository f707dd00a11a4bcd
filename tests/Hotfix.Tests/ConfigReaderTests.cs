using System;
using System.Collections.Generic;
using System.IO;
using Game;
using Game.Core.Configs;
using XlsxConvert.Auto.FogConf;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.LevelConf;
using XlsxConvert.Auto.PayConf;
using XlsxConvert.Auto.ResourcesConf;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The config reader's rules, through the real reader and the tables in StreamingAssets/Config.
    /// </summary>
    public class ConfigReaderTests
    {
        /// <summary>
        /// The tables are read from the test output folder, so the config files must be copied
        /// beside the test assembly.
        /// </summary>
        private static readonly string ConfigFolder =
            Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Config");

        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets a fresh reader and
        /// no cached lookup carries over.
        /// </summary>
        private readonly IConfigReader _reader = new GameConfigReader(ConfigFolder);

        [Fact]
        public void OneKeyFindsTheRecord()
        {
            var plank = _reader.GetRecord<GoodsConf_Goods_Record>(GoodsConf_Goods_Record.IndexDef.Id, 1002);

            Assert.NotNull(plank);
            Assert.Equal("Plank", plank.Name);
            Assert.Equal(1003, plank.Nextid);
            // A lookup by column name must return the very instance found through the index
            // definition, not an equal copy.
            Assert.Same(plank, _reader.GetRecord<GoodsConf_Goods_Record>(nameof(GoodsConf_Goods_Record.Id), 1002));
        }

        [Fact]
        public void SeveralKeysMustAllMatch()
        {
            // Keys come as name/value pairs, and a record is returned only when every pair
            // matches. That is why Stage 9 under ResourcesId 3001 finds nothing.
            var level3 = _reader.GetRecord<LevelConf_Level_Record>("Id", 1, "Level", 3);
            Assert.Equal(3, level3.Level);
            Assert.Equal(35, level3.Exp);

            Assert.True(_reader.TryGetRecord("ResourcesId", 3001, "Stage", 2, out ResourcesConf_ResourceTree_Record stage));
            Assert.Equal(2, stage.Stage);
            Assert.False(_reader.TryGetRecord("ResourcesId", 3001, "Stage", 9, out ResourcesConf_ResourceTree_Record _));
        }

        [Fact]
        public void NoMatchGivesFalseOrNull()
        {
            Assert.False(_reader.TryGetRecord<GoodsConf_Goods_Record>("Id", 999999, out var record));
            Assert.Null(record);
            Assert.Null(_reader.GetRecord<GoodsConf_Goods_Record>("Id", 999999));
            // An unknown column name gives null rather than throwing.
            Assert.Null(_reader.GetRecord<GoodsConf_Goods_Record>("NoSuchColumn", 1001));

            // A table without a file is empty.
            var count = 0;
            _reader.TraverseAllRecord<ResourcesConf_Npc_Record>(_ => count++);
            Assert.Equal(0, count);
        }

        [Fact]
        public void TraverseRecordsVisitsOnlyMatchingRecordsInFileOrder()
        {
            var tiles = new List<FogConf_Tile_Record>();
            _reader.TraverseRecords<FogConf_Tile_Record>(nameof(FogConf_Tile_Record.Area), 102, tiles.Add);

            // 21 and 174 are the counts in the shipped Tile table, so editing that file means
            // updating these numbers.
            Assert.Equal(21, tiles.Count);
            Assert.All(tiles, t => Assert.Equal(102, t.Area));
            // The first match is the tile at (7, 0), which pins file order rather than any sort by
            // key.
            Assert.Equal((7, 0), (tiles[0].PosX, tiles[0].PosY));

            var all = 0;
            _reader.TraverseAllRecord<FogConf_Tile_Record>(_ => all++);
            Assert.Equal(174, all);
        }

        [Fact]
        public void KeyMatchesTheCSharpPropertyNameToo()
        {
            // The column "types" is the property Types_ and is looked up as "Types".
            var folder = Path.Combine(Path.GetTempPath(), "config-reader-test-" + Guid.NewGuid().ToString("N"));
            // A one-table config in a private temporary folder keeps this test off the shipped
            // tables. The Guid keeps concurrent runs apart.
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "PayConf_Types.json"),
                    "[{\"types\": 1, \"Icon\": \"a.png\"}, {\"types\": 2, \"Icon\": \"b.png\"}]");
                var reader = new GameConfigReader(folder);

                Assert.Equal("b.png", reader.GetRecord<PayConf_Types_Record>("Types", 2).Icon);
                // The key is given as a long here, and the lookup must still match the stored
                // value 1.
                Assert.True(reader.TryGetRecord<PayConf_Types_Record, long>("Types", 1L, out var first));
                Assert.Equal(1, first.Types_);
            }
            finally
            {
                // The folder is deleted recursively even when an assert fails, so temporary
                // folders do not pile up.
                Directory.Delete(folder, true);
            }
        }
    }
}
