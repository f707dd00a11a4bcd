/*
 * Holds a snapshot of one goods item's state. It is built either from a server Item or, when there
 * is no server data, from the goods config for an id and a board location. Each kind of goods has
 * its own sub-message (building, castle foundation, castle, tree, fast worker, mine, exhibition,
 * artwork). A field is read only when its sub-message is present and otherwise falls back to a
 * default. Most fields are readonly once constructed. The drop flag and the exhibition and
 * maintenance values can still be changed.
 */
using System.Collections.Generic;
using Clientproto;
using Google.Protobuf.Collections;
using UnityEngine;
using XlsxConvert.Auto.GoodsConf;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using System.Linq;
using Item = Clientproto.Item;

namespace Hotfix.Game.Entities
{
    public class GoodsEntityContext
    {
        public readonly int GoodsId;
        public readonly Vector2Int Location;

        // 来自服务端的物品相关数据
        public readonly Item Data;
        
        // 来自于Item下
        public readonly long BuildingTime;
        public readonly int Interval;
        public readonly EmBuildingStatus Status;
        public readonly int Star;
        public readonly int Level;

        // 来自于CastleFoundation
        public readonly int CastleFoundationPalaceCount;

        // 以及Castle
        public readonly long CastleRecvTime;
        public readonly int CastleLevel;
        public readonly int CastleExp;
        public readonly int CastProductInterval;

        // 来自于Tree
        public readonly long MaturityStartTimes;
        public readonly int MaturityTime;
        public readonly int HarvestTimes;

        // 来自于FastWorker
        public readonly int CraftsmenTime;

        // 来自于MineResource
        public readonly int OreStar;
        public readonly int OreLevel;
        public readonly int DigCount;
        public readonly long DigStartTime;
        public readonly int DigNeedTime;
        public readonly EmMineStatus MineStatus;

        // 掉落信息
        public readonly List<int> dropGoods;
        public bool autoDropped;

        //画廊物品
        public int ExhibitionLevel;
        public long ExhibitionLastRecvTime; 
        public int ExhibitionInterval;
        //是否已经获得奖励
        public int HasReward;
        
        //雕塑
        public long LastMaintainTime;        

        /// <summary>
        /// data.PosList must hold at least one entry. If its first entry fails to parse, Location
        /// stays at (0, 0).
        /// </summary>
        public GoodsEntityContext(Item data)
        {
            GoodsId = data.Id;
            if (GoodsUtils.ParsePositionFromServerFormat(data.PosList[0], out var x, out var y))
            {
                Location.x = x;
                Location.y = y;
            }

            Data = data;

            // The config record is looked up for every item, but it is only used when Building is
            // absent, as the fallback for Interval. For example, an item with no Building gets
            // Interval = MergeTime, Status finished, and Star and Level of 1.
            var goodsRecord = GoodsUtils.GetGoodsConfig(GoodsId);

            BuildingTime = data.Building?.BuildTime ?? 0;
            Interval = data.Building?.Interval ?? goodsRecord.MergeTime;
            Status = data.Building?.Status ?? EmBuildingStatus.EmBuildingStatusFinish;
            Star = data.Building?.Star ?? 1;
            Level = data.Building?.Level ?? 1;

            CastleFoundationPalaceCount = data.CastleFoundation?.Num ?? 0;

            CastleRecvTime = data.Castle?.RecvTime ?? 0;
            // A missing castle defaults to stage 1 rather than 0, matching the config-built
            // constructor.
            CastleLevel = data.Castle?.Stage ?? 1;
            CastleExp = data.Castle?.Exp ?? 0;
            CastProductInterval = data.Castle?.Interval ?? 0;

            MaturityStartTimes = data.Tree?.LastCollectTime ?? 0;
            HarvestTimes = data.Tree?.CollectTimes ?? 0;
            MaturityTime = data.Tree?.Interval ?? 0;

            CraftsmenTime = data.FastWorker?.Seconds ?? 0;

            OreStar = data.MineResource?.Star ?? 1;
            OreLevel = data.MineResource?.Level ?? 1;
            DigCount = data.MineResource?.DigCount ?? 0;
            DigStartTime = data.MineResource?.StartTime ?? 0;
            DigNeedTime = data.MineResource?.NeedTime ?? 0;
            MineStatus = Data.MineResource?.Status ?? 0;

            // Copies the server id list into a new list, or stays null when Ids is null. Items
            // from the server are marked as already auto-dropped.
            dropGoods = data.Ids?.ToList();
            autoDropped = true;

            ExhibitionLevel = data.Exhibition?.Level ?? 0;
            ExhibitionLastRecvTime = data.Exhibition?.RecvTime ?? 0;
            ExhibitionInterval = data.Exhibition?.Interval ?? 0;
            HasReward = data.Exhibition?.HasReward ?? 0;
            LastMaintainTime = data.Artwork?.MaintainTime ?? 0;
        }

        /** 通过物品配置表增加一个物品(新手期用) */
        public GoodsEntityContext(int goodsId, Vector2Int location)
        {
            // Config-built items have no server Data. Their timings come from the goods record:
            // Interval from MergeTime, MaturityTime from HarvestTime, and DigCount from
            // FellingTimes unless the item is a mineral.
            GoodsId = goodsId;
            Location = location;

            Data = null;

            var goodsRecord = GoodsUtils.GetGoodsConfig(GoodsId);

            BuildingTime = 0;
            Interval = goodsRecord.MergeTime;
            Status = EmBuildingStatus.EmBuildingStatusFinish;
            Star = 1;
            Level = 1;
            
            CastleFoundationPalaceCount = 0;

            CastleRecvTime = 0;
            CastleLevel = 1;
            CastleExp = 0;
            CastProductInterval = 0;

            MaturityStartTimes = 0;
            HarvestTimes = 0;
            MaturityTime = goodsRecord.HarvestTime;

            // The craftsman time comes from a function-config lookup rather than from the goods
            // record.
            CraftsmenTime = FunctionUtils.GetIntValue(26);

            OreStar = 1;
            OreLevel = 1;
            DigStartTime = 0;
            DigNeedTime = 0;
            DigCount = goodsRecord.FellingTimes;
            MineStatus = EmMineStatus.EmMineStatusInit;
            // For minerals, DigCount is replaced by the mining times of the mineral record at star
            // 1 and level 1, which match the OreStar and OreLevel set above.
            if ((int)GoodsTypeDef.Mineral == goodsRecord.GoodType)
            {
                var mineRecord = GoodsUtils.GetMineralStarRecode(goodsId, 1, 1);
                DigCount = mineRecord.MiningTimes;
            }
            
            ExhibitionInterval = 0;
            ExhibitionLevel = 0;
            ExhibitionLastRecvTime = 0;

            LastMaintainTime = 0;

            dropGoods = null;
            // Unlike server-built items, config-built items start as not yet auto-dropped.
            autoDropped = false;
        }

        /** 是否是建筑物 */
        private bool IsBuilding(int goodsType)
        {
            // True only for the Church and Warehouse goods types.
            return goodsType == (int)GoodsTypeDef.Church || goodsType == (int)GoodsTypeDef.Warehouse;
        }
    }
}
