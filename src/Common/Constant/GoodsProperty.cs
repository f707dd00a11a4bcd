namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Property keys of a goods entity (Get/Set...Property). Where a key has a member in
    /// EntityDef.GoodsPropertyType it takes that number (201 and up), so raw numbers such as 201
    /// (goods id), 215 (work time) and 216 (work start time) read the same property; keys that the
    /// enum lacks count on from 301. Two names for one thing share one key (ID and ConfigId,
    /// CASTLE_LEVEL and CastleLevel).
    /// </summary>
    public static class GoodsProperty
    {
        public const int ID = (int)EntityDef.GoodsPropertyType.GoodsId;
        public const int ConfigId = ID;
        public const int CLASS = (int)EntityDef.GoodsPropertyType.Class;
        public const int PREFAB = (int)EntityDef.GoodsPropertyType.Prefab;
        public const int PREFAB_TYPE = (int)EntityDef.GoodsPropertyType.PrefabType;
        public const int NAME = (int)EntityDef.GoodsPropertyType.GoodsName;
        public const int NEXT_ID = (int)EntityDef.GoodsPropertyType.NextId;
        public const int RESOURCE = (int)EntityDef.GoodsPropertyType.Resource;
        public const int GOODS_TYPE = (int)EntityDef.GoodsPropertyType.GoodType;
        public const int MERGEABLE = (int)EntityDef.GoodsPropertyType.IsCompose;
        public const int SIZE = (int)EntityDef.GoodsPropertyType.Size;
        public const int EXP = (int)EntityDef.GoodsPropertyType.Exp;
        public const int MONEY = (int)EntityDef.GoodsPropertyType.Gold;
        public const int GROUND = (int)EntityDef.GoodsPropertyType.Ground;
        public const int DECORATION = (int)EntityDef.GoodsPropertyType.Decoration;

        /// <summary>
        /// Seconds a build (or another worker job) takes, counted from StartTimestamp.
        /// </summary>
        public const int BuildTime = (int)EntityDef.GoodsPropertyType.WorkTime;

        /// <summary>
        /// Server time the build started; 0 when not building.
        /// </summary>
        public const int StartTimestamp = (int)EntityDef.GoodsPropertyType.StartWorkerTime;

        /// <summary>
        /// Set once the building has been completed one time.
        /// </summary>
        public const int OnceBuildComplete = (int)EntityDef.GoodsPropertyType.WorkCompleted;

        public const int MOVABLE = (int)EntityDef.GoodsPropertyType.CanMove;
        public const int REMOVABLE = (int)EntityDef.GoodsPropertyType.CanRemove;
        public const int FELLING_TIME = (int)EntityDef.GoodsPropertyType.FellingTimes;
        public const int REMOVE_ID = (int)EntityDef.GoodsPropertyType.FelledId;
        public const int DIG_COUNT = (int)EntityDef.GoodsPropertyType.RemainingFellingTimes;
        public const int GOOD_RESOURCE = (int)EntityDef.GoodsPropertyType.MatureResource;
        public const int HARVEST_GOODS = (int)EntityDef.GoodsPropertyType.HarvestableResource;
        public const int HARVEST_DROP = (int)EntityDef.GoodsPropertyType.HarvestableDrop;
        public const int MATURITY_TIME = (int)EntityDef.GoodsPropertyType.MaturityTime;
        public const int HARVESTED_TIMES = (int)EntityDef.GoodsPropertyType.HarvestTimes;
        public const int HARVEST_EXP = (int)EntityDef.GoodsPropertyType.HarvestExp;
        public const int MATURITY_START_TIME = (int)EntityDef.GoodsPropertyType.MaturityStartTimes;
        public const int HARVEST_TIMES = (int)EntityDef.GoodsPropertyType.MaturityTimes;
        public const int GROWING_RESOURCE = (int)EntityDef.GoodsPropertyType.GrowingResource;
        public const int DIE_ENERGY = (int)EntityDef.GoodsPropertyType.RemoveWitheredPower;
        public const int DIE_SHOW = (int)EntityDef.GoodsPropertyType.WitheredDropPreview;
        public const int DIE_DROP = (int)EntityDef.GoodsPropertyType.WitheredDrop;
        public const int DROP_TIME = (int)EntityDef.GoodsPropertyType.RemoveWitheredTime;
        public const int TREASURE_REWARD = (int)EntityDef.GoodsPropertyType.TreasureDrop;
        public const int QUANTITY = (int)EntityDef.GoodsPropertyType.Quantity;
        public const int CLICK_TIPS = (int)EntityDef.GoodsPropertyType.ClickTips;
        public const int ACTIVITY = (int)EntityDef.GoodsPropertyType.Activity;
        public const int STAR = (int)EntityDef.GoodsPropertyType.MineralResourcesLevel;
        public const int LEVEL = (int)EntityDef.GoodsPropertyType.MineralResourcesStage;
        public const int CASTLE_FOUNDATION_PALACE_COUNT = (int)EntityDef.GoodsPropertyType.CastleFoundationPlaceNumber;
        public const int CASTLE_RECV_TIME = (int)EntityDef.GoodsPropertyType.CastleRecvTime;
        public const int CASTLE_LEVEL = (int)EntityDef.GoodsPropertyType.CastleLevel;
        public const int CastleLevel = CASTLE_LEVEL;
        public const int CASTLE_EXP = (int)EntityDef.GoodsPropertyType.CastleExp;

        /// <summary>
        /// A castle's progress towards its next level is its exp.
        /// </summary>
        public const int TotalProgress = CASTLE_EXP;
        public const int CASTLE_PRODUCT_INTERVAL = (int)EntityDef.GoodsPropertyType.CastleRecvIntervalTime;
        public const int EXHIBITION_LEVEL = (int)EntityDef.GoodsPropertyType.ExhibitionLevel;
        public const int EXHIBITION_LAST_RECV_TIME = (int)EntityDef.GoodsPropertyType.ExhibitionLastRecvTime;
        public const int EXHIBITION_INTERNAL = (int)EntityDef.GoodsPropertyType.ExhibitionRecvInterval;
        public const int LAST_MAINTAIN_TIME = (int)EntityDef.GoodsPropertyType.LastMaintainTime;
        public const int Artwork_autoDropped = (int)EntityDef.GoodsPropertyType.AutoDropped;
        public const int WORKER_FREE = (int)EntityDef.GoodsPropertyType.WorkerFree;
        public const int EXHIBITION_HAS_REWARD = (int)EntityDef.GoodsPropertyType.HasReward;

        // Keys the enum has no member for.

        /// <summary>
        /// Start and length of a goods' timed job (build, felling, dig), and whether it starts over
        /// by itself. Start and length are the work keys 216 and 215 that the views read.
        /// </summary>
        public const int LAST_COUNTDOWN_START_TIME = StartTimestamp;
        public const int COUNTDOWN_TIME = BuildTime;
        public const int COUNTDOWN_AUTO_CYCLE = 303;

        public const int CRAFTSMEN_TIME = 304;
        public const int CraftsmenProgress = 305;

        /// <summary>
        /// Set when a dug-out goods has nothing left and is to be removed.
        /// </summary>
        public const int DESTROY_EMPTY = 306;


        public const int GtId = 308;
        public const int GtUpdateNotice = 309;

        /// <summary>
        /// Set on the last build stage of a building.
        /// </summary>
        public const int LastBuild = 310;

        /// <summary>
        /// Entity id of the hero (npc) bound to this goods.
        /// </summary>
        public const int BindNpcEntityId = 311;

        /// <summary>
        /// Set on a building kept as a backup (not yet placed for real).
        /// </summary>
        public const int IsBackUp = 312;

        /// <summary>
        /// Power an activity building costs to start.
        /// </summary>
        public const int ActivityCost = ACTIVITY;

        /// <summary>
        /// How a goods is recycled (text).
        /// </summary>
        public const int RecyclePlanType = 314;

        /// <summary>
        /// Facing of a castle foundation (DirectionDef).
        /// </summary>
        public const int Direct = 315;

        /// <summary>
        /// 1 while a reward goods still shows its box.
        /// </summary>
        public const int ShowBoxType = 316;

        public const int ThemeId = 317;

        /// <summary>
        /// Digs an ore needs for its current stage, and the digs done.
        /// </summary>
        public const int OreStageNeed = 318;
        public const int OreStageStep = 319;

        /// <summary>
        /// Animation a goods view plays (text); empty for none.
        /// </summary>
        public const int AnimationName = 320;

        /// <summary>
        /// Set while a crop is producing.
        /// </summary>
        public const int IsProduction = 321;

        /// <summary>
        /// Goods id an exhibit is producing; 0 when none.
        /// </summary>
        public const int InProductGoodsId = 322;

        /// <summary>
        /// Whether an ore can be dug now, how many digs a day it allows and its daily cycles.
        /// </summary>
        public const int Extractable = 323;
        public const int DailyExtractLimit = 324;
        public const int DailyCycleLimit = 325;

        public const int TestUser = 326;

        /// <summary>
        /// Icons (paths) of a castle foundation, built and not built.
        /// </summary>
        public const int FoundationIcon = 327;
        public const int FoundationNoBuiltIcon = 328;

        /// <summary>
        /// Reward state of an activity castle (ActivityCastleState).
        /// </summary>
        public const int ActivityCastleState = 329;

        /// <summary>
        /// Object a goods carries (GoodsDef.ObjType: its goods type) and its first parameter (its
        /// goods id, which is a character's hero id).
        /// </summary>
        public const int ObjType = GOODS_TYPE;
        public const int ObjParam1 = ID;
    }
}
