/*
 * Builds a complete snapshot of the player's client state as a protobuf SetData message, for
 * derived modules that send it to the server. OnActivate caches the sibling modules the collectors
 * read, so activation must come before any collection. CollectClientFullData fills the top-level
 * player fields and calls GetCurrentSceneData, which asks each scene-related module for its part
 * and fills repeated and map fields in place. SortSceneData then gives areas, blocks and items a
 * fixed order. Helpers for an optional log file created by reflection, Deflate plus Base64
 * compression and scene-entry logging complete the base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Common;
using Game.Constant;
using Game.Network;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Module;
using Hotfix.Engine.Views;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Key;
using Hotfix.Game.Modules.Maintain;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Plot;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Praise;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.Modules.ViceIsland;
using vFrame.Core.Base;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using Item = Clientproto.Item;

namespace Hotfix.Game.Modules.Player
{
    /// <summary>
    /// Derived modules get data collection, logging and compression through the protected members;
    /// nothing here sends a request itself.
    /// </summary>
    public abstract class PlayerDataModuleBase : ModuleBase
    {
        /// <summary>
        /// Request options for the Auth server type, passed by derived modules to their HTTP calls.
        /// </summary>
        protected readonly NetworkOptions NetworkOptions = new(ServerType.Auth);
        /// <summary>
        /// Created by reflection in InitLogFile, then destroyed and cleared in OnDeactivate.
        /// </summary>
        private IBaseObject<string> _logToFile;

        /// <summary>
        /// Stays null unless every step of InitLogFile succeeds, so callers must invoke it with ?.
        /// rather than directly.
        /// </summary>
        protected Action<string> LogToFileAction;

        private SceneModule _sceneModule;
        private ExpBookModule _expBookModule;
        private HeroModule _heroModule;
        private KeyModule _keyModule;
        private PlayerModule _playerModule;
        private TimeLimitGiftModule _timeLimitGiftModule;
        /// <summary>
        /// Static, so one counter is shared by every instance of every derived module;
        /// CollectClientFullData pre-increments it, so the first snapshot gets 10001, the next
        /// 10002, and so on.
        /// </summary>
        private static ulong _messageId = 10000;
        /// <summary>
        /// The collectors use these cached modules without null checks, so collecting before
        /// activation would fail on a null field.
        /// </summary>
        protected override void OnActivate()
        {
            _sceneModule = GetModule<SceneModule>();
            _expBookModule = GetModule<ExpBookModule>();
            _heroModule = GetModule<HeroModule>();
            _keyModule = GetModule<KeyModule>();
            _playerModule = GetModule<PlayerModule>();
            _timeLimitGiftModule = GetModule<TimeLimitGiftModule>();
            base.OnActivate();
        }

        protected override void OnDeactivate()
        {
            // Destroyed and nulled so that a later deactivation does not destroy the same object
            // twice; clearing the action drops the closure that holds the instance.
            _logToFile?.Destroy();
            _logToFile = null;

            LogToFileAction = null;

            base.OnDeactivate();
        }

        /// <summary>
        /// GetCurrentSceneData dereferences the current scene without a check, so callers should
        /// confirm this before collecting.
        /// </summary>
        protected bool IsReadyToUpload()
        {
            return _sceneModule.CurrentScene != null;
        }

        protected void InitLogFile(string dir)
        {
            // The type is found by name in the assembly that holds Logger; each failed step below
            // logs a warning and returns, leaving LogToFileAction null.
            var logToFileType = typeof(Logger).Assembly.GetType("vFrame.Core.Loggers.LogToFile");
            if (null == logToFileType)
            {
                Logger.Warning(LogTagDef.PlayerSync, "Get type of 'vFrame.Core.Loggers.LogToFile' failed.");
                return;
            }

            _logToFile = Activator.CreateInstance(logToFileType) as IBaseObject<string>;
            if (null == _logToFile)
            {
                Logger.Warning(LogTagDef.PlayerSync, "Create 'LogToFile' instance failed.");
                return;
            }

            // The method info is looked up once and captured by the closure, so each later write
            // is a single reflective Invoke.
            var appendTextInfo = logToFileType.GetMethod("AppendText", BindingFlags.Instance | BindingFlags.Public);
            if (null == appendTextInfo)
            {
                Logger.Warning(LogTagDef.PlayerSync, "No 'AppendText' method info.");
                return;
            }

            // Local time with unpadded month and day, and zero-padded hours, minutes and seconds,
            // so each call made in a different second starts a new file.
            var fileName = $"{DateTime.Now:yyyy-M-d_HH-mm-ss}.log";
            // Files go under the platform's persistent data path, in logs/<dir>/.
            var path = PathUtils.Combine(UnityEngine.Application.persistentDataPath, "logs", dir, fileName);
            _logToFile.Create(path);
            LogToFileAction = s =>
            {
                // Each line is prefixed with the current time in the sortable "u" format.
                var line = $"[{DateTime.Now:u}] {s}";
                appendTextInfo.Invoke(_logToFile, new object[] { line });
            };
        }

        /// <summary>
        /// Precondition: a current scene must exist. Each call uses up a new message id, even if
        /// the result is never sent.
        /// </summary>
        protected SetData CollectClientFullData()
        {
            var uiBlockingModule = GetModule<UiBlockingModule>();
            var payRecordModule = GetModule<PayRecordModule>();

            var diamond = _playerModule.Diamond;
            var gold = _playerModule.Gold;

            var data = new SetData
            {
                MessageID = ++_messageId,
                ItemIndex = GoodsEntity.GetStartIndex(),
                Diamond = diamond,
                Gold = gold,
                Scene = GetCurrentSceneData(),
                UnlockFuncs = { uiBlockingModule.GetLockStateToServer() },
                Version = Singleton<GameApp>.Instance().AssetsVersion,
                Praise = GetPraiseData(),
                AdWatchTimes = _playerModule.PlayAdCount,
                AccUseDiamond = _timeLimitGiftModule.GetTotalConsumeDiamond(),
                NoAdsExpireTime = _playerModule.NoAdsExpireTime,
                AdData = _playerModule.GetAdData(),
            };

            var bubbleModule = GetModule<BubbleModule>();
            // The bubble module writes straight into the message's repeated field instead of
            // returning a list.
            bubbleModule.GetBubblesToServer(data.SceneBubbles);

            //派发活动
            var actModule = GetModule<ActivityModule>();
            data.ActDataList.AddRange(actModule.SaveOpenActData());
            actModule.SaveOpenActivityIds(data.ActIdList);

            //限时礼包
            data.TimeGifts.Add(_timeLimitGiftModule.SaveGiftData());

            //限时付费礼包信息导出
            var payModule = GetModule<PayModule>();
            data.PayedGifts.AddRange(payModule.GetPaidGift());
            
            //强制引导
            var guideModule = GetModule<GuideModule>();
            var guideIds = guideModule.GetCompleteGuideIds();
            data.GuideIds.Add(guideIds);
            // CurGuideId is always sent as 0; guides still in progress travel in CurGuideIds
            // instead.
            data.CurGuideId = 0;
            var guideIdList = guideModule.GetDoingGuideIds();
            data.CurGuideIds.Add(guideIdList);
            
            //箭头id集合
            var arrowMgr = GetModule<GuideTipsArrowModule>();
            var arrowIds = arrowMgr.ExportArrowIds();
            data.ArrowIds.Add(arrowIds);

            //内购记录
            payRecordModule.FillRecords(data.Records);

            // Sorting last gives the repeated fields a stable order, whatever order the modules
            // enumerated them in.
            SortSceneData(data.Scene);

            return data;
        }

        protected Clientproto.Scene GetCurrentSceneData()
        {
            // Not null-checked; see IsReadyToUpload.
            var sceneEntity = _sceneModule.CurrentScene;
            var sceneId = sceneEntity.GetIntProperty(eSceneProp.SceneId);
            var scene = new Clientproto.Scene
            {
                SceneId = sceneId,
                Level = sceneEntity.GetIntProperty(eSceneProp.Level),
                Exp = sceneEntity.GetIntProperty(eSceneProp.Expression),
                Stars = sceneEntity.GetIntProperty(eSceneProp.Star),
                Action = sceneEntity.GetIntProperty(eSceneProp.Action),
                TicketLow = sceneEntity.GetIntProperty(eSceneProp.TicketLow),
                TicketMiddle = sceneEntity.GetIntProperty(eSceneProp.TicketMiddle),
                TicketHigh = sceneEntity.GetIntProperty(eSceneProp.TicketHigh),
                WorkerIndex = sceneEntity.GetWorkerIndex(),
                LastRecoverTime = sceneEntity.GetLongProperty(eSceneProp.LastRecoverTime),
                UnlimitActionStartTime = sceneEntity.GetLongProperty(eSceneProp.UnlimitActionStartTime),
                UnlimitActionConitnueTime = sceneEntity.GetIntProperty(eSceneProp.UnlimitActionDuration),
                ExpBooks = { _expBookModule.GetAllExpBookToServer() },
                MainTask = GetMainTaskData(),
                DayTask = GetDayTaskData(),
                ShopData = GetShopData(),
                ActionShop = GetActionShopData(sceneId),
                Sprite = GetSceneSpriteData(),
                ViceIsland = GetViceIslandData(),
                SpriteAdWatchTimes = _playerModule.GetPlayAdSpiritCount(sceneId),
                GameTaskData = GetGameTaskData(),
                AccUseAction = _timeLimitGiftModule.GetTotalConsumePower(),
            };

            // Repeated and map fields are filled after construction: the collectors receive the
            // message's own collections and add to them in place.
            GetSceneAreaData(scene.AreaList);
            GetSceneBlockData(scene.BlockList);
            GetSceneItemData(scene.ItemList);
            GetSceneWorkerData(sceneEntity, scene.WorkerList);
            GetSceneHandbookData(sceneEntity, scene.Handbook);
            GetPlots(sceneEntity, scene.Plots);
            GetSceneOrderData(scene.Orders);
            GetSceneMaterialsData(scene.Materials);
            _heroModule.SavePropertyCountToServer(scene.Attrs);
            _heroModule.SaveAttributeCountToServer(scene.AttrsUp);

            return scene;
        }

        protected static long GetServerTime()
        {
            // The timestamp comes from the network manager's game-server clock, not the device
            // clock.
            return Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
        }

        protected int GetCurrentSceneId()
        {
            var sceneEntity = _sceneModule.CurrentScene;
            // Returns 0 when no scene is loaded.
            return sceneEntity?.SceneId ?? 0;
        }
        
        private void GetSceneAreaData(ICollection<Clientproto.Area> ret)
        {
            var areaModule = GetModule<AreaModule>();
            var areas = areaModule.GetAreas(AreaType.All);
            foreach (var area in areas)
            {
                // Locked areas are skipped, so the server receives only areas in another state,
                // with the enum cast to int.
                if (area.State == AreaState.Locked) continue;

                var data = new Clientproto.Area { Id = area.Id, State = (int)area.State };
                ret.Add(data);
            }
        }

        private void GetSceneBlockData(ICollection<Clientproto.Block> ret)
        {
            var blockModule = GetModule<BlockModule>();
            var blocks = blockModule.GetBlocks();
            foreach (var block in blocks)
            {
                var data = new Clientproto.Block
                {
                    AreaId = block.AreaId,
                    Pos = new Position { PosX = block.Coords.x, PosY = block.Coords.y },
                    State = (int)block.State
                };
                ret.Add(data);
            }
        }

        private void GetSceneItemData(ICollection<Item> ret)
        {
            var goodsModule = GetModule<GoodsModule>();
            var uids = goodsModule.GetAllGoods();
            // A null goods list leaves the item list empty.
            if (uids == null) return;

            foreach (var uid in uids)
            {
                var goodsEntity = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetEntityManager()
                    .GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, uid);
                // A uid with no live entity is skipped without a log.
                if (goodsEntity == null) continue;

                var data = GoodsUtils.ExportServerDataFromGoodsEntity(goodsEntity);
                ExportHeroDataFromGoodsEntity(goodsEntity, data);
                ret.Add(data);
            }
        }

        private void ExportHeroDataFromGoodsEntity(GoodsEntity goodsEntity, Item data)
        {
            var objType = goodsEntity.GetIntProperty(eGoodsProp.ObjType);
            // Only goods whose object type is Hero get hero data; all others keep the plain
            // exported item.
            if (objType != GoodsDef.ObjType.Hero) return;

            var heroModule = GetModule<HeroModule>();
            // ObjParam1 is used as the hero index for both property lookups.
            var itemIndex = goodsEntity.GetIntProperty(eGoodsProp.ObjParam1);
            var heroData = new ItemHero
            {
                Exp = heroModule.GetHeroProperty(itemIndex, NpcPropertyType.Exp),
                Level = heroModule.GetHeroProperty(itemIndex, NpcPropertyType.Level)
            };
            data.Hero = heroData;
        }

        private void GetSceneWorkerData(SceneEntity scene, ICollection<Clientproto.Worker> ret)
        {
            var workers = scene.GetWorkers();
            foreach (var w in workers)
            {
                var data = new Clientproto.Worker
                {
                    Id = w.Id,
                    ItemId = w.ItemIndex,
                    Expire = w.Expire
                };
                ret.Add(data);
            }
        }

        private void GetSceneOrderData(IDictionary<int, Clientproto.Order> mapOrders)
        {
            // Orders are exported only in the Lobby scene; in every other scene the map stays
            // empty.
            if (_sceneModule.CurrentSceneId != (int)eSceneId.Lobby) return;

            var orderModule = GetModule<OrderModule>();
            var orders = orderModule.GetAllOrders();
            foreach (var keyValue in orders)
            {
                var detail = keyValue.Value;
                var data = new Clientproto.Order
                {
                    Id = detail.Id,
                    ItemIndex = detail.ItemIndex,
                    Recipe = detail.Recipe,
                    BeginTime = detail.BeginTime,
                    Interval = detail.Interval,
                    CdEndTime = detail.CoolEndTime,
                    DropLeftTimes = detail.DropLeftTimes
                };
                // Keyed by the order's own Id, not the source dictionary key; IDictionary.Add
                // rejects a key that is already present.
                mapOrders.Add(detail.Id, data);
            }
        }

        private void GetSceneMaterialsData(IDictionary<int, int> mapMaterials)
        {
            var materialModule = GetModule<MaterialModule>();
            // Only the materials of the current scene id are copied.
            var materials = materialModule.GetAllMaterialsBySceneId(_sceneModule.CurrentSceneId);
            foreach (var keyValue in materials) mapMaterials.Add(keyValue.Key, keyValue.Value);
        }

        private Clientproto.Sprite GetSceneSpriteData()
        {
            var spiritModule = GetModule<Spirit.NewSpiritModule>();
            return spiritModule.ExportSprite();
        }
        
        private void GetSceneHandbookData(SceneEntity sceneEntity, IDictionary<int, bool> handbook)
        {
            var sceneId = sceneEntity.SceneId;
            var photoAlbumModule = GetModule<PhotoAlbumModule>();
            // Handbook states are read per scene id and copied entry by entry into the message
            // map.
            var goodsSate = photoAlbumModule.GetGoodsStateBySceneId(sceneId);
            foreach (var keyValue in goodsSate)
            {
                handbook.Add(keyValue.Key, keyValue.Value);
            }
        }

        private MainTask GetMainTaskData()
        {
            var mainTask = new MainTask();
            var mainTaskModule = GetModule<Task.MainTaskModule>();
            var taskData = mainTaskModule.GetMainTaskData();
            foreach (var keyValue in taskData)
            {
                mainTask.Tasks.Add(keyValue.Key, keyValue.Value);
            }
            return mainTask;
        }

        private DayTask GetDayTaskData()
        {
            var dayTaskModule = GetModule<Task.DailyTaskModule>();
            var dailyTask = dayTaskModule.GetDailyTaskData();
            return dailyTask;
        }

        private void GetPlots(SceneEntity sceneEntity, IDictionary<int, int> plots)
        {
            var sceneId = sceneEntity.SceneId;
            var plotModule = GetModule<PlotModule>();
            var saveplots = plotModule.GetPlots(sceneId);
            foreach (var value in saveplots)
            {
                plots.Add(value.Key, value.Value);
            }
        }

        private GameTaskData GetGameTaskData()
        {
            var gameTaskModule = GetModule<Task.GameTaskModule>();
            var gameTask = gameTaskModule.GetGameTaskData();
            return gameTask;
        }

        private void GetThemeTaskData(IDictionary<int, ThemeTask> themeTasks)
        {
            var themeTaskModule = GetModule<Task.ThemeTaskModule>();
            var taskDatas =  themeTaskModule.GetThemeTaskData();
            foreach (var value in taskDatas)
            {
                themeTasks.Add(value.Key, value.Value);
            }
        }

        private void GetKeyData( Clientproto.ViceIsland viceIslandData)
        {
            // The current key index is stored alongside every key position.
            viceIslandData.StarBubbleIndex = _keyModule.GetKeyIndex();
            foreach (var v in _keyModule.GetAllKeys())
            {
                var data = new StarBubble()
                {
                    Index = v.Index,
                    PosX = v.LocalPosition.x,
                    PosY = v.LocalPosition.y,
                    PosZ = v.LocalPosition.z
                };
                // Keys are mapped by their Index, with the full local x, y and z position.
                viceIslandData.StarBubbles.Add(v.Index, data);
            }
        }
        
        private Clientproto.ViceIsland GetViceIslandData()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            // Returns null outside the ViceIsland scene, so the message's ViceIsland field stays
            // unset there.
            if (sceneId != (int)eSceneId.ViceIsland) return null;
            var titleModule = GetModule<TitleModule>();
            var maintainModule = GetModule<MaintainModule>();
            var maintainPoint = maintainModule.GetMaintainPoint();
            var maintainItemNum = maintainModule.GetMaintainItemNum();

            var data = new Clientproto.ViceIsland
            {
                MaintainPoint = maintainPoint,
                MaintainItemNum = maintainItemNum,
                CurTitle = titleModule.WearTitleNumber
            };
            
            var themeModule = GetModule<ThemeModule>();
            themeModule.GetThemeListToServer(data.ThemeList);
            titleModule.GetTitleListToServer(data.TitleList);
            // Theme tasks are exported only as part of the ViceIsland data.
            GetThemeTaskData(data.ThemeTaskInfo);
            GetKeyData(data);

            return data;
        }
        
        private Clientproto.Praise GetPraiseData()
        {
            var praiseModule = GetModule<PraiseModule>();
            return praiseModule.GetPraiseData();
        }

        private ShopData GetShopData()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            var shopModule = GetModule<ShopModule>();
            var shopData = new ShopData();
            // A scene with no refresh time or shop items leaves the defaults in ShopData.
            if (shopModule.LastRefreshTimeDic.TryGetValue(sceneId, out var lastRefreshTime))
                shopData.LastRefreshTime = lastRefreshTime;
            if (shopModule.MainShopItemDic.TryGetValue(sceneId, out var shopItemObjs))
            {
                foreach (var pair in shopItemObjs)
                {
                    var id = pair.Key;
                    var item = pair.Value;
                    shopData.ShopBuyData.Add(id, item.BuyTimes);
                    // Buy counts are sent for every item, but the reward item only for items with
                    // Refresh above 0.
                    if (item.Refresh > 0)
                        shopData.RandItems.Add(id, item.RewardItem);
                }
            }

            return shopData;
        }

        private ActionShop GetActionShopData(int sceneId)
        {
            var shopModule = GetModule<Hotfix.Game.Modules.ManualShop.ManualShopModule>();
            return shopModule.ExportActionShopData(sceneId);
        }

        protected void LogEnterSceneData(S2C_EnterScene data)
        {
            if (null == data) return;
            // Works on a clone so that sorting does not reorder the caller's message.
            data = data.Clone();

            SortSceneData(data.Scene);

            var str = JsonUtils.PrettyPrint(data);
            Logger.Debug(LogTagDef.PlayerSync, "PlayerDataSyncModule::OnEnterScene {0}", str);

            // In the editor the JSON is also copied to the system clipboard.
            if (UnityEngine.Application.isEditor) UnityEngine.GUIUtility.systemCopyBuffer = str;
        }

        /// <summary>
        /// Sorts in place. Areas go by Id, blocks by AreaId, then PosX, then PosY, and items by
        /// Index.
        /// </summary>
        protected static void SortSceneData(Clientproto.Scene scene)
        {
            var areaList = scene.AreaList.ToList();
            areaList.Sort((a, b) =>
            {
               return a.Id.CompareTo(b.Id);
            });
            // A repeated field cannot be sorted directly, so it is copied to a list, sorted,
            // cleared and refilled.
            scene.AreaList.Clear();
            scene.AreaList.AddRange(areaList);

            var blockList = scene.BlockList.ToList();
            // Example with (AreaId, PosX, PosY): (2,1,0), (1,3,5), (1,3,2) becomes (1,3,2),
            // (1,3,5), (2,1,0).
            blockList.Sort((a, b) =>
            {
                if (a.AreaId != b.AreaId)
                {
                    return a.AreaId.CompareTo(b.AreaId);
                }
                if (a.Pos.PosX != b.Pos.PosX)
                {
                    return a.Pos.PosX.CompareTo(b.Pos.PosX);
                }
                return a.Pos.PosY.CompareTo(b.Pos.PosY);
            });
            scene.BlockList.Clear();
            scene.BlockList.AddRange(blockList);

            var itemList = scene.ItemList.ToList();
            itemList.Sort((a, b) =>
            {
                return a.Index.CompareTo(b.Index);
            });
            scene.ItemList.Clear();
            scene.ItemList.AddRange(itemList);
        }

        /// <summary>
        /// UTF-8 bytes are compressed with raw Deflate (no zlib header), then Base64-encoded;
        /// decoding must reverse these steps with Base64 and then DeflateStream.
        /// </summary>
        protected static string CompressString(string uncompressedString)
        {
            byte[] compressedBytes;
            using (var uncompressedStream = new MemoryStream(Encoding.UTF8.GetBytes(uncompressedString)))
            {
                using (var compressedStream = new MemoryStream())
                {
                    // setting the leaveOpen parameter to true to ensure that compressedStream will not be closed when compressorStream is disposed
                    // this allows compressorStream to close and flush its buffers to compressedStream and guarantees that compressedStream.ToArray() can be called afterward
                    using (var compressorStream =
                           new DeflateStream(compressedStream, CompressionLevel.Optimal, true))
                    {
                        uncompressedStream.CopyTo(compressorStream);
                    }

                    compressedBytes = compressedStream.ToArray();
                }
            }

            return Convert.ToBase64String(compressedBytes);
        }

        protected string GetUID()
        {
            var playerModule = GetModule<PlayerModule>();
            // Returns an empty string when the player module or its player entity is missing.
            return playerModule?.PlayerEntity == null ? string.Empty : playerModule.UID;
        }
    }
}
