/*
 * Keeps a collection state for every goods item listed in the handbook config and answers UI
 * queries about it. On activation it reads the scene and handbook tables, then parses each
 * handbook record's Prop string of "goodsId_reward" pairs separated by '|' into a GoodsInfo per
 * goods id, starting as UnClaimable, and caches each handbook's ordered goods id list. Server data
 * on first scene load sets states to Received or Available, and goods events move UnClaimable
 * goods to Available. Each state change dispatches HandBookStateChange. Tab and index queries are
 * derived from the per-scene _items map and the ordered goods lists.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Hotfix.Common.Constant;
using Game.Constant;
using XlsxConvert.Auto.HandbookConf;
using Game.Core.Configs;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using GameApp = Game.GameApp;
using Clientproto;
using Hotfix.Engine;
using XlsxConvert.Auto.GoodsConf;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Scene;
using XlsxConvert.Auto.NpcConf;
using Game.Utils;

namespace Hotfix.Game.Modules.PhotoAlbum
{
    public class PhotoAlbumModule : ModuleBase
    {
        /// <summary>
        /// Handbook records in config traversal order; both the goods parsing and the _goodsList
        /// keys come from this list.
        /// </summary>
        private readonly List<HandbookConf_Handbook_Record> _handBook = new List<HandbookConf_Handbook_Record>();
        /// <summary>
        /// Every scene record from config; SetItemsInHandBook filters it by scene.
        /// </summary>
        private readonly List<HandbookConf_Scene_Record> _handScene = new List<HandbookConf_Scene_Record>();

        private readonly IConfigReader _reader = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();
        
        /// <summary>
        /// Keyed by goods id; State holds a State value as an int.
        /// </summary>
        private readonly Dictionary<int, GoodsInfo> _goodsInfo = new Dictionary<int, GoodsInfo>();
        /// <summary>
        /// Tab type to handbook ids for the scene last passed to SetItemsInHandBook; each call
        /// clears and rebuilds it.
        /// </summary>
        private readonly Dictionary<int, List<int>> _items = new Dictionary<int, List<int>>();
        /// <summary>
        /// Handbook id to its goods ids in Prop order; filled once on activation.
        /// </summary>
        private readonly Dictionary<int, List<int>> _goodsList = new Dictionary<int, List<int>>();
        /// <summary>
        /// Handbook id to the album type of the first scene record with that id; read while
        /// building each GoodsInfo.
        /// </summary>
        private readonly Dictionary<int, PhotoAlbumType> _albumTypeDic = new Dictionary<int, PhotoAlbumType>();
 
        public struct ItemInfo
        {
            public HandbookConf_Handbook_Record Config;
        }

        /// <summary>
        /// Written only by JudgeAndSetArrow.
        /// </summary>
        public bool _isOpenArrow = false;

        /// <summary>
        /// Grows across every scene passed to SetItemsInHandBook; that method does not clear it, so
        /// NPC ids from earlier scenes remain.
        /// </summary>
        private readonly List<int> _npcPhotoAlbumIds = new List<int>();

        /// <summary>
        /// Values are cast directly from the scene config Type column, so the numbers must match
        /// the table.
        /// </summary>
        public enum PhotoAlbumType
        {
            None = 0,
            Npc = 1,                //npc

            Building = 2,
            Crops = 3,
            ResourceTree = 4,
            TreasureChest = 5,     //宝箱      
            Currencies = 6,

            Activity = 7,
            
            ViceIslandCommon = 8,
            ViceIslandGeneral = 9,
            ViceIslandPrecious = 10,
            ActBuilding = 11,
            ActBox = 12,
        }

        /// <summary>
        /// Stored as plain ints in GoodsInfo.State and in events; TryGetState uses -1 for an
        /// unknown id, outside this range.
        /// </summary>
        public enum State
        {
            Received = 0,   //已领取
            Available = 1,  //可领取
            UnClaimable = 2,//未解锁
        }

        /// <summary>
        /// Order matters: the scene table fills _albumTypeDic before SetInitState reads it, and
        /// ReadHandBookConfig must fill _handBook before the two init passes walk it.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            ReadHandBookSceneConfig();
            ReadHandBookConfig();
            SetInitState();
            SetInitGoodList();
        }
        
        [Event(EventIdDef.LoadScenePriority40)]
        public void OnEnterScene(IEvent e)
        {
            SetStateByServerData(e);
        }

        void SetStateByServerData(IEvent data)
        {
            // Only the first load of a scene applies server states; later loads leave local states
            // untouched.
            var loadSceneData = data.GetContext() as LoadSceneContext;
            if (!loadSceneData.FirstLoad)
                return;

            Clientproto.Scene sceneData = loadSceneData.Data;
            if (sceneData?.Handbook == null)
                return;

            // A true value maps to Received (0) and false to Available (1); goods missing from the
            // map keep their state, and ids unknown to the module are ignored by SetState.
            foreach (var item in sceneData.Handbook)
            {
                if (item.Value)
                    SetState(item.Key, 0);
                else
                    SetState(item.Key, 1);
            }
        }
        /// <summary>
        /// Any Received goods turns the arrow off immediately; otherwise it is on when at least one
        /// goods is Available. States {1,2} give true, {2,2} give false, and any set containing 0
        /// gives false.
        /// </summary>
        void JudgeAndSetArrow()
        {
            var hasRewardCount = 0;
            foreach (var item in _goodsInfo)
            {
                if (item.Value.State == 0)
                {
                    _isOpenArrow = false;
                    return;
                }
                if (item.Value.State == 1)
                    hasRewardCount++;
            }

            _isOpenArrow = hasRewardCount != 0;
        }
        void SetInitState()
        {
            // Cleared first so re-activation does not hit duplicate keys in the Add below.
            _goodsInfo.Clear();
            foreach (var item in _handBook)
            {
                SubAndSetState(item);
            }
        }

        void SetInitGoodList()
        {
            _goodsList.Clear();
            foreach (var item in _handBook)
            {
                // GetGoodsId re-reads the handbook record from the reader instead of using the
                // record in hand.
                _goodsList.Add(item.Id,GetGoodsId(item.Id));
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a handbook id not loaded on activation.
        /// </summary>
        public List<int> GetGoodsList(int id)
        {
            return _goodsList[id];
        }

        /// <summary>
        /// Prop "1001_5|1002_10" yields goods 1001 with reward 5 and goods 1002 with reward 10,
        /// both UnClaimable and both tagged with this handbook's album type. The type stays None
        /// when no scene record has this handbook id.
        /// </summary>
        void SubAndSetState(HandbookConf_Handbook_Record table)
        {
            _albumTypeDic.TryGetValue(table.Id, out PhotoAlbumType albumType);
            var idRewardList = table.Prop.Split('|');
            foreach (var idReward in idRewardList)
            {
                var idRewardSplit = idReward.Split('_');
                // An entry without exactly one '_' is logged and skipped, so the rest of the Prop
                // string still loads.
                if (idRewardSplit.Length != 2)
                {
                    //必须以_做分离
                    Logger.Error(LogTagDef.Config,
                        "PhotoAlbumModule cannot parse idReward! IdRewardStr is {0}",
                        idReward);
                    continue;
                }

                // The Float style lets the text carry a sign, decimal point or exponent; a failed
                // parse logs and skips only this entry.
                var idResult = int.TryParse(idRewardSplit[0], NumberStyles.Float, CultureInfo.InvariantCulture, out int id);
                if (!idResult)
                {
                    Logger.Error(LogTagDef.Config,
                        "PhotoAlbumModule cannot get goodsId! IdRewardStr is {0}",
                        idReward);
                    continue;
                }

                var rewardResult = int.TryParse(idRewardSplit[1], NumberStyles.Float, CultureInfo.InvariantCulture, out int reward);
                if (!rewardResult)
                {
                    Logger.Error(LogTagDef.Config,
                        "PhotoAlbumModule cannot get reward! IdRewardStr is {0}",
                        idReward);
                    continue;
                }

                var goodInfo = new GoodsInfo
                {
                    Config = _reader.GetRecord<GoodsConf_Goods_Record>("Id", id),
                    State = (int)State.UnClaimable,
                    Reward = reward,
                    AlbumType = albumType
                };
                
                // Dictionary.Add throws if the same goods id appears in more than one Prop entry,
                // so each goods id must be listed once across all handbooks.
                _goodsInfo.Add(id, goodInfo);
            }
        }

        /// <summary>
        /// The entry is replaced with a new GoodsInfo carrying over config, reward and album type.
        /// Unknown ids are ignored, and setting the same state again writes but dispatches nothing.
        /// </summary>
        public void SetState(int id, int state)
        {
            if (!_goodsInfo.TryGetValue(id, out GoodsInfo val)) 
                return;
            var goodsInfo = new GoodsInfo
            {
                Config = _goodsInfo[id].Config,
                State = state,
                Reward = val.Reward,
                AlbumType = val.AlbumType
            };
            // Read before the overwrite so the event can report the previous state.
            var originState = _goodsInfo[id].State;
            _goodsInfo[id] = goodsInfo;
            if (state != originState)
            {
                var context = new StateChangeContext
                {
                    Id = id,
                    BeforeState = originState,
                    CurrentState = state
                };
                GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.HandBookStateChange, context);
            }
        }
        
        /// <summary>
        /// Throws for an unknown id; use TryGetState when the id may be absent.
        /// </summary>
        public int GetState(int id)
        {
            return _goodsInfo[id].State;
        }

        public int TryGetState(int id)
        {
            if (!_goodsInfo.ContainsKey(id))
                return -1;
            return _goodsInfo[id].State;
        }

        /// <summary>
        /// 查表拿不到的时候 返回 PhotoAlbumType.None
        /// </summary>
        public PhotoAlbumType GetAlbumType(int goodsId)
        {
            if (!_goodsInfo.TryGetValue(goodsId, out GoodsInfo val)) 
                return PhotoAlbumType.None;
            return val.AlbumType;
        }

        /// <summary>
        /// The type comes from the goods config record attached when parsing.
        /// </summary>
        public int GetType(int id)
        {
            return _goodsInfo[id].Config.GoodType;
        }

        public GoodsInfo GetGoodInfo(int id)
        {
            return _goodsInfo[id];
        }

        /// <summary>
        /// 拿到图鉴排序在前面的道具id表
        /// </summary>
        public List<int> GetGoodsId(int id)
        {
            var idRewardList = _reader.GetRecord<HandbookConf_Handbook_Record>("Id", id).Prop.Split('|');
            var idList = new List<int>();
            foreach (var idReward in idRewardList)
            {
                var idRewardSplit = idReward.Split('_');
                if (idRewardSplit.Length != 2)
                {
                    //必须以_做分离
                    Logger.Error(LogTagDef.Config,
                        "PhotoAlbumModule cannot parse prop! Prop str is {0}",
                        idReward);
                    continue;
                }

                var idResult = (int) float.Parse(idRewardSplit[0], CultureInfo.InvariantCulture);
                idList.Add(idResult);
            }

            return idList;
        }

        /// <summary>
        /// Returns the reward parsed from Prop, or 0 with an error log for an unknown goods id.
        /// </summary>
        public int GetAwardCount(int id)
        {
            if (!_goodsInfo.TryGetValue(id, out GoodsInfo val))
            {
                Logger.Error(LogTagDef.Config,
                    "PhotoAlbumModule cannot get GoodsInfo! GoodsId is {0}",
                    id);
                return 0;
            }

            return val.Reward;
        }       
       
        #region 请求领取相关消息
        [Event(EventIdDef.GoodsAdd)]
        public void OnGoodsAdded(IEvent e)
        {
            // The event context is the goods entity guid; the int property read from the entity is
            // then used as the goods id for the state lookup.
            ulong guid = (ulong) e.GetContext();
            var info = Singleton<HotfixApp>.Instance().GetEntityManager()
                .GetEntity(EntityDef.EntityType.Goods, guid) as GoodsEntity;
            if (info == null)
                return;
            int id = info.GetIntProperty(201,0);
            var state = TryGetState(id);
            // Only goods still UnClaimable (2) whose entity State is 0 become Available; the
            // unlock event carries the entity guid, not the goods id.
            if (state == 2)
            {
                if (info.State == 0)
                {
                    SetState(id, 1);
                    GameApp.Instance().GetEventDispatcher().DispatchEvent(
                        EventIdDef.HandBookUnlockNewGoods,guid);
                }
            }
            
            // Runs after every goods add, whether or not a state changed.
            JudgeAndSetArrow();
        }
        
        [Event(EventIdDef.GoodsViewUpdate)]
        public void OnGoodsViewUpdate(IEvent e)
        {
            // ToList takes a snapshot of the guids before the loop runs.
            var goods = (IEnumerable<ulong>) e.GetContext();
            foreach (var guid in goods.ToList())
            {
                var info = Singleton<HotfixApp>.Instance().GetEntityManager()
                    .GetEntity(EntityDef.EntityType.Goods, guid) as GoodsEntity;
                if (info == null)
                    continue;
                int handbookId = info.GetIntProperty(201,0);
                var state = TryGetState(handbookId);
                if (state == 2)
                {
                    if (info.State == 0)
                    {
                        SetState(handbookId, 1);
                        GameApp.Instance().GetEventDispatcher().DispatchEvent(
                            EventIdDef.HandBookUnlockNewGoods, guid);
                    }
                }
            }
        }
        #endregion
        
        #region 界面相关
        void ReadHandBookSceneConfig()
        {
            _handScene.Clear();
            _albumTypeDic.Clear();
            // Duplicate scene records for one handbook id all go into _handScene, but only the
            // first one's Type is kept as the album type.
            _reader.TraverseAllRecord((HandbookConf_Scene_Record s) =>
            {
                _handScene.Add(s);
                if (!_albumTypeDic.ContainsKey(s.Id))
                {
                    _albumTypeDic.Add(s.Id, (PhotoAlbumType) s.Type);
                }
            });
        }

        void ReadHandBookConfig()
        {
            _handBook.Clear();
            _reader.TraverseAllRecord((HandbookConf_Handbook_Record s) => { _handBook.Add(s); });
        }

        public List<HandbookConf_Handbook_Record> GetHandBookInfos()
        {
            // Returns the live list, not a copy.
            return _handBook;
        }

        /// <summary>
        /// Linear scan; null when the id is absent.
        /// </summary>
        public HandbookConf_Handbook_Record GetHandBookInfo(int id)
        {
            foreach (var item in _handBook)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        public List<HandbookConf_Scene_Record> GetHandBookInScene()
        {
            return _handScene;
        }

        /// <summary>
        /// Returns the smallest tab type in _items, capped at Activity (7). Keys {3,8} give 3, keys
        /// {8,9} give 7, and an empty map gives 7.
        /// </summary>
        public int GetDefaultPageIndex()
        {
            if (_items == null)
            {
                return -1;
            }

            int minRank = (int) PhotoAlbumType.Activity;
            foreach (var item in _items)
            {
                minRank = (item.Key < minRank) ? item.Key : minRank;
            }

            return minRank;
        }

        /// <summary>
        /// Scene records (10, type 1), (11, type 3), (12, type 1) for the scene produce {1:[10,12],
        /// 3:[11]}; ids keep _handScene order.
        /// </summary>
        public void SetItemsInHandBook (int scene)
        {
            _items.Clear();
            foreach (var item in _handScene)
            {
                if (item.Scene != scene)
                {
                    continue;
                }

                var type = item.Type;
                if (!_items.ContainsKey(type))
                {
                    var ids = new List<int> { item.Id };
                    _items.Add(type, ids);
                }
                else
                {
                    _items[item.Type].Add(item.Id);
                }

                if (type == (int)PhotoAlbumType.Npc)
                {
                    if (!_npcPhotoAlbumIds.Contains(item.Id))
                    {
                        _npcPhotoAlbumIds.Add(item.Id);
                    }
                }
            }
        }

        [Event(EventIdDef.AfterEnterScene)]
        public void OnAfterEnterScene(IEvent e)
        {
            // The event context is the new scene id as an int.
            var newSceneId = (int)e.GetContext();
            SetItemsInHandBook(newSceneId);
        }

        public bool JudgeTab(int index)
        {
            return _items != null && _items.ContainsKey(index);
        }

        /// <summary>
        /// Returns the live map, which is rebuilt by later SetItemsInHandBook calls, including
        /// those made from GetCurrentNotRecvCount.
        /// </summary>
        public Dictionary<int, List<int>> GetOpenTabInfo()
        {
            return _items;
        }

        public List<int> GetNpcPhotoAlbumIds()
        {
            return _npcPhotoAlbumIds;
        }

        /// <summary>
        /// True as soon as any goods has GoodType 20; throws for a goods id not in _goodsInfo.
        /// </summary>
        public bool CheckHasCharacter(List<int> goodsIds)
        {
            foreach (var goodsId in goodsIds)
            {
                if (_goodsInfo[goodsId].Config.GoodType == 20)
                {
                    return true;
                }
            }

            return false;
        }      
        
        /// <summary>
        /// 查找这个列表的某个id 返回排序下最高的index 没发现返回-1
        /// </summary>
        public int FindGoodsMaxIndex(int id)
        {
            int lastIndex = - 1;
            var idList = FindGoodsIdList(id);
            for (var i = 0; i < idList.Count; i++)
            {
                if (_goodsInfo[idList[i]].State == 1 || _goodsInfo[idList[i]].State == 0)
                    lastIndex = i;
            }

            return lastIndex;
        }
        
        /// <summary>
        /// 查找handbookId 对应的GoodsIdList
        /// </summary>
        public List<int> FindGoodsIdList(int id)
        {
            foreach (var info in _handBook)
            {
                var  goodsIdList = _goodsList[info.Id];

                foreach (var goodsId in goodsIdList)
                {
                    if (goodsId == id)
                        return goodsIdList;
                }
            }

            return null;
        }
      
        /// <summary>
        /// For each handbook id, takes the last goods of its list and checks whether that list has
        /// any Received or Available goods. Returns the position of the last handbook that does, or
        /// -1.
        /// </summary>
        public int CheckCharacterHasQuestion(List<int> characterIdList)
        {
            if (characterIdList == null)
            {
                return -1;
            }
            int lastIndex = -1;
            for (var i = 0; i < characterIdList.Count; i++)
            {
                var goodsIds = GetGoodsId(characterIdList[i]);
                var lastId = GetLastId(goodsIds);
                
                if (FindGoodsMaxIndex(lastId) != -1)
                {
                    lastIndex = i;
                }
            }

            return lastIndex;
        }
        
        /// <summary>
        /// Linear search; -1 when absent.
        /// </summary>
        public int GetGoodsIndexInPath(int id, List<int> idList)
        {
            for (var i = 0; i < idList.Count; i++)
            {
                if (id == idList[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the last element, or 0 for an empty list.
        /// </summary>
        public int GetLastId(List<int> goodsIds)
        {
            int lastId = 0;
            foreach (var id in goodsIds)
            {
                lastId = id;
            }

            return lastId;
        }
        
        /// <summary>
        /// True when nothing in the goods's handbook list is Received or Available.
        /// </summary>
        public bool JudgeCharacterInfo(int id)
        {
            return FindGoodsMaxIndex(id) == -1;
        }
        #endregion

        /// <summary>
        /// Reads the config directly instead of _items, returning the distinct tab types for the
        /// scene in first-seen order.
        /// </summary>
        public List<int> GetTabsType(int scene)
        {
            var tabList = new List<int>();
            _reader.TraverseRecords("Scene", scene, (HandbookConf_Scene_Record s) =>
            {
                if (!tabList.Contains(s.Type))
                {
                    tabList.Add(s.Type);
                }
            });

            return tabList;
        }

        /// <summary>
        /// Any Available goods makes the handbook Available; no Received goods makes it
        /// UnClaimable; all Received makes it Received. States [0,2,2] give Available, [0,0] give
        /// Received, and [2,2] give UnClaimable.
        /// </summary>
        public int GetCharacterState(int id)
        {
            if (!_goodsList.ContainsKey(id))
            {
                return -1;
            }

            int received = 0;
            var hasReward = false;
            foreach (var goodId in _goodsList[id])
            {
                var state= GetState(goodId);
                if (state == (int) State.Available)
                {
                    hasReward = true;
                    // Stops early because one Available goods already decides the result.
                    break;
                }

                if (state == (int) State.Received)
                {
                    received++;
                }
            }

            if (hasReward)
            {
                return (int)State.Available;
            }

            if (received <= 0)
            {
                return (int) State.UnClaimable;
            }

            // A partly received list is still reported as Available.
            if (received > 0 && received < (_goodsList[id].Count))
            {
                return (int) State.Available;
            }
            
            return (int)State.Received;
        }

        /// <summary>
        /// 根据场景Id拿到图鉴中道具item是否能领取 
        /// 没做过不返回
        /// </summary>
        public Dictionary<int, bool> GetGoodsStateBySceneId(int sceneId)
        {
            var handbookIds =new List<int>();
            _reader.TraverseRecords("Scene", sceneId, (HandbookConf_Scene_Record v) => { handbookIds.Add(v.Id); });
            var goodsList = new List<int>();
            foreach (var handbookId in handbookIds)
            {
                goodsList.AddRange(GetGoodsId(handbookId));
            }

            var ret = new Dictionary<int, bool>();
            foreach (var goodsId in goodsList)
            {
                var state = GetState(goodsId);
                if(state == (int)State.UnClaimable)
                    continue;
                ret[goodsId] = state == (int)State.Received;
            }

            return ret;
        }
        
        public int GetCurrentNotRecvCount(int type)
        {
            // Returns 0 when no scene is loaded.
            var sceneModule = GetModule<SceneModule>();
            if (sceneModule.CurrentScene == null)
            {
                return 0;
            }
            // Side effect: rebuilds _items for the current scene before counting.
            SetItemsInHandBook(sceneModule.CurrentSceneId);
            if (_items == null || !_items.ContainsKey(type))
            {
                return 0;
            }

            // Counts Available goods across every handbook in the given tab of the current scene.
            int count = 0;
            foreach (var info in _items[type])
            {
                var goodsIdList = GetGoodsId(info);
                foreach (var goodsId in goodsIdList)
                {
                    if (GetState(goodsId) == (int) State.Available)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        public List<int> GetHasRewardId(List<int> ids)
        {
            var rewardIds = new List<int>();
            foreach (var myId in ids)
            {
                // Throws for a handbook id not cached on activation.
                var goodsIds = GetGoodsList(myId);
                if (JudgeHasReward(goodsIds))
                {
                    rewardIds.Add(myId);
                }
            }

            return rewardIds;
        }

        /// <summary>
        /// Returns the position of the last handbook whose first goods's list has anything Received
        /// or Available. It returns 0 both when that is the first handbook and when none match.
        /// </summary>
        public int GetNewCharacterIndex(List<int> ids)
        {
            var index = 0;
            for (var i = 0; i < ids.Count; i++)
            {
                if (FindGoodsMaxIndex(_goodsList[ids[i]][0]) != -1)
                    index = i;
            }

            return index;
        }
        
        public bool JudgeHasReward(List<int> ids)
        {
            // A null list gives false; unknown ids give -1 from TryGetState and never count as
            // Available.
            if (ids == null) return false;

            foreach (var id in ids)
            {
                if (TryGetState(id) == (int) State.Available)
                {
                    return true;
                }
            }

            return false;
        }
        
        public string GetNpcAnimationPath(int id)
        {
            var npcConfig = _reader.GetRecord<NpcConf_Npc_Record>("NpcId", id);
            // Both NPC paths combine the fixed UI bundle folder with a field of the NPC config
            // record.
            return PathUtils.Combine("Assets/Bundles/UI/UICommon/Npc/", npcConfig.Animation);
        }

        public string GetNpcIconPath(int id)
        {
            var npcConfig = _reader.GetRecord<NpcConf_Npc_Record>("NpcId", id);
            return PathUtils.Combine("Assets/Bundles/UI/UICommon/Npc/", npcConfig.Icon);
        }
        
        /// <summary>
        /// Received and Available both count as unlocked; only UnClaimable (2) does not.
        /// </summary>
        public bool IsCharacterUnlocked(int goodsId)
        {
            return GetState(goodsId) != 2;
        }
       
        /// <summary>
        /// An unknown handbook returns -1 with allGoods 0. Otherwise allGoods is the list length
        /// and the result is the last Available index, or 0 when none. States [0,1,2,1] give 3 with
        /// allGoods 4.
        /// </summary>
        public int GetLastRewardIndex(int id, out int allGoods)
        {
            allGoods = 0;
            if (!_goodsList.ContainsKey(id))
            {
                return -1;
            }

            int index = 0;
            int lastIndex = 0;
            var idList = _goodsList[id];
            foreach (var goodId in idList)
            {
                if (_goodsInfo[goodId].State == (int)State.Available)
                {
                    lastIndex = index;
                }

                index++;
            }

            allGoods = index;
            return lastIndex;
        }
        
        /// <summary>
        /// True only when every goods in the list containing goodsId is Received.
        /// </summary>
        public bool IsGoodsListRecv(int goodsId)
        {
            var idList = FindGoodsIdList(goodsId);
            foreach(var id in idList)
                if (GetState(id) != (int) State.Received)
                {
                    return false;
                }

            return true;
        }
        
        /// <summary>
        /// True when any goods in the list containing goodsId is Available.
        /// </summary>
        public bool JudgeGoodsListAvailable(int goodsId)
        {
            var idList = FindGoodsIdList(goodsId);
            foreach(var id in idList)
                if (GetState(id) == (int) State.Available)
                {
                    return true;
                }

            return false;
        }
    }
}
