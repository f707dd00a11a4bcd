/*
 * Keeps the bubbles of each scene; each bubble holds a list of goods that drop out when it is
 * popped. _bubbleDic maps a scene id to a ServerBubble, which holds that scene's highest issued
 * bubble index and its BubbleContext entries, and many public methods work on the current scene
 * from SceneModule. Data arrives in the login reply, where the server's id/count pairs are
 * expanded into one goods id per item. It goes back through GetBubblesToServer, which run-length
 * packs the ids again. Creating, moving, refreshing and dropping a bubble dispatch bubble events
 * so views can follow.
 */
using System.Collections.Generic;
using Clientproto;
using Game;
using Game.Common;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using UnityEngine;
using Event = Hotfix.Engine.Base.Components.EventAttribute;

namespace Hotfix.Game.Modules.Bubble
{
    using Bubble = Clientproto.Bubble;

    /// <summary>
    /// 泡泡系统
    /// </summary>
    public class BubbleModule : ModuleBase
    {
        // ------------------------------其他Module------------------------------
        private GoodsModule _goodsModule;
        private SceneModule _sceneModule;
        private IEventDispatcher _dispatcher;

        // ------------------------------常量------------------------------
        private const int BubbleShowCount = 4;

        // ------------------------------数据------------------------------
        private class ServerBubble
        {
            /// <summary>
            /// Last bubble index issued for the scene; GetNextBubbleDataId increments it, and
            /// server-supplied bubbles may only raise it.
            /// </summary>
            public ulong BubbleMaxId;
            /// <summary>
            /// The scene's bubbles keyed by their index; each value's goods list is expanded, with
            /// one entry per item.
            /// </summary>
            public readonly Dictionary<ulong, BubbleContext> BubbleDic = new Dictionary<ulong, BubbleContext>();

            public ServerBubble(ulong bubbleMaxId)
            {
                BubbleMaxId = bubbleMaxId;
            }

            /// <summary>
            /// Replaces the whole map from server data. A bubble whose ids and counts expand to
            /// nothing, or whose two lists differ in length, is not kept.
            /// </summary>
            public void LoadServerBubbleDic(IDictionary<ulong, Bubble> serverBubbles)
            {
                BubbleDic.Clear();
                foreach (var pair in serverBubbles)
                {
                    var bubbleIndex = pair.Key;
                    var data = pair.Value;
                    var localData = ParseLocalData(data.Ids, data.Nums);
                    if (localData.Count > 0)
                    {
                        // Server bubbles are restored as scene bubbles with no refresh event id
                        // (-1), at the stored x and y and with the stored flag.
                        var bubbleData = new BubbleContext(BubbleType.SceneBubble, bubbleIndex, -1,
                            new Vector3(data.PosX, data.PosY, 0), data.Flag);

                        bubbleData.SetGoodsDrop(localData);
                        BubbleDic.Add(bubbleIndex, bubbleData);
                    }
                }
            }

            /// <summary>
            /// Builds the server form of each bubble; a bubble whose goods list is null or empty is
            /// left out.
            /// </summary>
            public IDictionary<ulong, Bubble> ParseServerBubbleDic()
            {
                var serverBubble = new Dictionary<ulong, Bubble>();
                foreach (var pair in BubbleDic)
                {
                    var bubbleData = GetBubbleData(pair.Value);
                    if(bubbleData == null)
                        continue;
                    
                    serverBubble.Add(pair.Key, bubbleData);
                }

                return serverBubble;
            }
        }

        // ------------------------------服务端数据容器------------------------------
        private readonly Dictionary<int, ServerBubble> _bubbleDic = new Dictionary<int, ServerBubble>();

        /// <summary>
        /// Dependencies are looked up at creation, and the other methods assume they are set.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            _goodsModule = GetModule<GoodsModule>();
            _sceneModule = GetModule<SceneModule>();
            _dispatcher = GameApp.Instance().GetEventDispatcher();
        }

        /// <summary>
        /// Packs one bubble for the server by turning its expanded goods list into parallel ids and
        /// counts. Returns null when the list is null or empty. The position is taken from x and y
        /// of the local position, and z is sent as 0.
        /// </summary>
        public static Bubble GetBubbleData(BubbleContext data)
        {
            var dropIds = data.GoodsDrop.GetGoodsDropIds();
            if (dropIds == null || dropIds.Count == 0)
            {
                return null;
            }

            dropIds = SimplifyDropIds(dropIds, out var numList);
            if (dropIds == null)
            {
                return null;
            }

            var bubble = new Bubble
            {
                Index = data.BubbleIndex,
                PosX = data.LocalPosition.x,
                PosY = data.LocalPosition.y,
                PosZ = 0,
                Ids = {dropIds},
                Nums = {numList},
                Flag = data.IsOtherSceneFlag,
            };
            return bubble;
        }

        /// <summary>
        /// Expands parallel id/count lists into one entry per item: ids [7, 9] with counts [2, 1]
        /// give [7, 7, 9]. Negative ids are skipped, and a count of zero or less adds nothing.
        /// Lists of different length log an error and yield an empty list.
        /// </summary>
        private static List<int> ParseLocalData(IList<int> ids, IList<int> nums)
        {
            var localData = new List<int>();
            if (ids.Count == nums.Count)
            {
                for (var i = 0; i < ids.Count; i++)
                {
                    var id = ids[i];
                    if (id < 0)
                        continue;

                    var num = nums[i];
                    for (var j = 0; j < num; j++)
                        localData.Add(id);
                }
            }
            else
            {
                Debug.LogError($"Bubble ParseServerIds fail! {ids.Count} != {nums.Count}");
            }

            return localData;
        }

        /// <summary>
        /// Run-length packs the expanded list, merging only neighbouring equal ids: [3, 3, 5, 3]
        /// gives ids [3, 5, 3] with counts [2, 1, 1]. A run is written only when its id is above
        /// zero, so runs of zero or negative ids are dropped.
        /// </summary>
        private static List<int> SimplifyDropIds(List<int> dropIds, out List<int> numList)
        {
            var result = new List<int>();
            numList = new List<int>();

            var dropId = -1;
            var num = 0;
            foreach (var id in dropIds)
            {
                if (id != dropId)
                {
                    // 添加新一种掉落
                    if (dropId > 0)
                    {
                        result.Add(dropId);
                        numList.Add(num);
                    }

                    dropId = id;
                    num = 1;
                }
                else
                {
                    // 同一种掉落,增加数量
                    num++;
                }
            }

            // 添加最后一次读取的物品数据
            if (dropId > 0 && num > 0)
            {
                result.Add(dropId);
                numList.Add(num);
            }

            if (result.Count == numList.Count)
            {
                return result;
            }

            Debug.LogError($"Bubble SimplifyDropIds fail! {result.Count} != {numList.Count}");
            return null;
        }

        /// <summary>
        /// Runs on the login event; a context that is not a login reply is ignored.
        /// </summary>
        [Event(EventIdDef.UserLogin)]
        public void OnUserLogin(IEvent e)
        {
            if (!(e.GetContext() is S2C_Login loginData))
                return;

            LoadBubbleDataByServer(loginData.SceneBubbles);
        }

        /// <summary>
        /// All existing scene data is dropped before loading, so a null or empty map from the
        /// server leaves no bubbles at all. Each scene's counter starts from the server's
        /// BubbleIndex.
        /// </summary>
        private void LoadBubbleDataByServer(IDictionary<int, SceneBubbles> sceneBubbleDic)
        {
            _bubbleDic.Clear();

            if (sceneBubbleDic == null || sceneBubbleDic.Count <= 0)
                return;

            foreach (var pair in sceneBubbleDic)
            {
                var sceneId = pair.Key;
                var bubbles = pair.Value;

                var serverBubble = new ServerBubble(bubbles.BubbleIndex);
                serverBubble.LoadServerBubbleDic(bubbles.Bubbles);

                _bubbleDic.Add(sceneId, serverBubble);
            }
        }

        // ------------------------------发往服务端------------------------------

        public void GetBubblesToServer(IDictionary<int, SceneBubbles> serverData)
        {
            // The target map is cleared first, so it ends up holding exactly the scenes kept here,
            // including scenes whose bubbles were all removed.
            serverData.Clear();
            foreach (var pair in _bubbleDic)
            {
                var sceneId = pair.Key;
                var serverData1 = pair.Value;
                serverData.Add(sceneId, new SceneBubbles
                {
                    BubbleIndex = serverData1.BubbleMaxId,
                    Bubbles = {serverData1.ParseServerBubbleDic()}
                });
            }
        }

        // ------------------------------场景-泡泡状态切换------------------------------

        public void MoveBubbleToScene(ulong bubbleId)
        {
            // Only a UI bubble of the current scene changes; a scene bubble is left as it is, and
            // no event is sent.
            var check = _bubbleDic.TryGetValue(_sceneModule.CurrentSceneId, out var data);
            if (!check)
                return;

            if (data.BubbleDic.TryGetValue(bubbleId, out var bubbleData))
            {
                if (bubbleData.Type != BubbleType.UIBubble)
                    return;

                bubbleData.SetBubbleType(BubbleType.SceneBubble);
                _dispatcher.DispatchEvent((int) EventIdDef.BubbleCreateScene, bubbleId);
            }
            else
            {
                Debug.LogError($"MoveBubbleToScene cannot find bubble data by id! {bubbleId}");
            }
        }

        /// <summary>
        /// 传递泡泡的ID获取泡泡数据
        /// </summary>
        public BubbleContext GetBubbleData(ulong bubbleId)
        {
            // Looks only in the current scene; returns null when the scene or the bubble is
            // unknown.
            var check = _bubbleDic.TryGetValue(_sceneModule.CurrentSceneId, out var data);
            if (!check)
                return null;

            if (!data.BubbleDic.TryGetValue(bubbleId, out var bubbleData))
                return null;

            return bubbleData;
        }

        /// <summary>
        /// 获取当前场景内的全部泡泡
        /// </summary>
        /// <returns>全部泡泡</returns>
        public IEnumerable<BubbleContext> GetAllBubbleData()
        {
            var check = _bubbleDic.TryGetValue(_sceneModule.CurrentSceneId, out var data);
            if (check)
            {
                // This is the live values view of the scene's map, so later creates and drops show
                // through it; returns null when the scene has no entry.
                return data.BubbleDic.Values;
            }

            return null;
        }

        /// <summary>
        /// Same as GetAllBubbleData, but for any scene id, without consulting SceneModule.
        /// </summary>
        public IEnumerable<BubbleContext> GetBubbleDataBySceneId(int sceneId)
        {
            var check = _bubbleDic.TryGetValue(sceneId, out var data);
            if (!check)
            {
                return null;
            }

            return data.BubbleDic.Values;
        }

        public ulong CreateBubbleToScene(IEnumerable<int> dropGoodsIds, Vector3 localPosition)
        {
            // Taking the id first also creates the scene's ServerBubble when it is missing, and
            // CreateBubble needs that entry to find.
            var bubbleId = GetNextBubbleDataId();
            CreateBubble(bubbleId, BubbleType.SceneBubble, localPosition, dropGoodsIds);
            return bubbleId;
        }

        public ulong CreateBubbleToScene(Bubble bubble, Vector3 localPosition)
        {
            // Keeps the server-assigned index instead of issuing one, so the index must exceed the
            // scene's BubbleMaxId. E.g. with max 4, index 5 is accepted and raises the max to 5,
            // while index 4 is refused and 0 is returned.
            var bubbleId = bubble.Index;
            var check = _bubbleDic.TryGetValue(_sceneModule.CurrentSceneId, out var serverBubble);
            if (!check || bubbleId <= serverBubble.BubbleMaxId)
            {
                Debug.LogError(
                    $"CreateBubbleToScene by server bubble fail! index {bubbleId} <= {(check ? (long) serverBubble.BubbleMaxId : -1)}");
                return 0;
            }

            serverBubble.BubbleMaxId = bubbleId;
            CreateBubble(bubbleId, BubbleType.SceneBubble, localPosition, ParseLocalData(bubble.Ids, bubble.Nums));
            return bubbleId;
        }

        public ulong CreateBubbleToUI(IEnumerable<int> dropGoodsIds, Vector3 worldPosition,
            int waitRefreshEventId = -1)
        {
            // UI bubbles are stored in the local space of the Dialog canvas, so the world point is
            // converted first.
            var canvasTrans = (Transform) HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Dialog");
            var localPosition = canvasTrans.InverseTransformPoint(worldPosition);

            var bubbleId = GetNextBubbleDataId();
            CreateBubble(bubbleId, BubbleType.UIBubble, localPosition, dropGoodsIds, waitRefreshEventId);
            return bubbleId;
        }

        public ulong CreateBubbleToUI(Bubble bubble, Vector3 worldPosition, int waitRefreshEventId = -1)
        {
            // Unlike the other overload, this one needs the current scene to have an entry
            // already, and it ignores bubble.Index and issues a fresh id.
            var check = _bubbleDic.TryGetValue(_sceneModule.CurrentSceneId, out var serverBubble);
            if (!check)
            {
                Debug.LogError(
                    $"CreateBubbleToScene by server bubble failed currentScene {_sceneModule.CurrentSceneId} found no bubble");
                return 0;
            }

            var bubbleId = GetNextBubbleDataId();

            var canvasTrans = (Transform) HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel("Dialog");
            var localPosition = canvasTrans.InverseTransformPoint(worldPosition);

            CreateBubble(bubbleId, BubbleType.UIBubble, localPosition, ParseLocalData(bubble.Ids, bubble.Nums),
                waitRefreshEventId);

            return bubbleId;
        }

        /// <summary>
        /// 为这个泡泡生成一个 服务器相关ID
        /// </summary>
        /// <param name="sceneId">设置此值使 目标场景的泡泡初始化</param>
        private ulong GetNextBubbleDataId(int sceneId = -1)
        {
            // -1 means the current scene. A scene with no entry gets one here with max 1, and 1 is
            // returned; otherwise the max is bumped and returned, e.g. max 4 gives 5.
            var id = sceneId == -1 ? _sceneModule.CurrentSceneId : sceneId;
            if (!_bubbleDic.TryGetValue(id, out var serverBubble))
            {
                _bubbleDic.Add(id, new ServerBubble(1)); //先行创建好相关类
                return 1;
            }

            serverBubble.BubbleMaxId++;

            return serverBubble.BubbleMaxId;
        }

        private void CreateBubble(ulong index, BubbleType type, Vector3 localPosition, IEnumerable<int> dropGoodsIds,
            int waitRefreshEventId = -1)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            // Callers issue the index through GetNextBubbleDataId or check the scene entry before
            // calling, so the entry is normally present.
            if (!_bubbleDic.TryGetValue(sceneId, out var bubbleData))
            {
                Debug.LogError($"CreateBubble cannot get bubbleDataDic by sceneId {sceneId}!");
                return;
            }

            var bubbleContext = new BubbleContext(type, index, waitRefreshEventId, localPosition);
            bubbleContext.SetGoodsDrop(dropGoodsIds);
            // Dictionary.Add throws on an index already in the map.
            bubbleData.BubbleDic.Add(index, bubbleContext);
            vFrame.Core.Loggers.Logger.Info("创建泡泡");
            // Unlike the other bubble events, this one carries the whole context rather than the
            // id.
            _dispatcher.DispatchEvent((int) EventIdDef.BubbleCreate, bubbleContext);
        }

        /// <summary>
        /// 生产其他场景泡泡
        /// </summary>
        /// <param name="sceneId">场景ID</param>
        /// <param name="goodsIds">物品ID</param>
        public void CreateOtherSceneBubble(int sceneId, IEnumerable<int> goodsIds)
        {
            // Collects goods for a given scene into one flagged bubble. If the scene's newest
            // bubble (index BubbleMaxId) is flagged, the goods are appended to it; otherwise a new
            // flagged bubble is made at the origin. No event is dispatched.
            var sceneBubbleId = 0UL;
            ServerBubble serverBubbleData;
            var ck = _bubbleDic.TryGetValue(sceneId, out serverBubbleData);
            if (!ck)
            {
                sceneBubbleId = GetNextBubbleDataId(sceneId);
                serverBubbleData = _bubbleDic[sceneId];
            }
            else
            {
                sceneBubbleId = serverBubbleData.BubbleMaxId;
            }

            if (!serverBubbleData.BubbleDic.TryGetValue(sceneBubbleId, out var bubbleD) ||
                !bubbleD.IsOtherSceneFlag)
            {
                // If no bubble sits at the max index, that index is reused; if an unflagged one
                // does, a new index is issued. E.g. max 3 with unflagged bubble 3 gives flagged
                // bubble 4, and a later call appends to bubble 4.
                sceneBubbleId = bubbleD == null ? sceneBubbleId : GetNextBubbleDataId(sceneId);
                bubbleD = new BubbleContext(BubbleType.SceneBubble, sceneBubbleId, -1, Vector3.zero, true);
                bubbleD.SetGoodsDrop(goodsIds);
                serverBubbleData.BubbleDic.Add(sceneBubbleId, bubbleD);
                return;
            }

            var goodsData = bubbleD.GoodsDrop.GetGoodsDropIds();
            goodsData.AddRange(goodsIds);
            bubbleD.SetGoodsDrop(goodsData);
        }

        /// <summary>
        /// 通过泡泡ID，获取展示物品
        /// </summary>
        public int[] GetBubbleShowGoodsIds(ulong bubbleId)
        {
            // An unknown scene or bubble gives an empty array rather than BubbleShowCount slots.
            var sceneId = _sceneModule.CurrentSceneId;
            if (!_bubbleDic.TryGetValue(sceneId, out var bubbleData))
            {
                Debug.LogError($"GetBubbleShowGoodsIds cannot get bubbleDataDic by sceneId {sceneId}!");
                return new int[0];
            }

            if (!bubbleData.BubbleDic.TryGetValue(bubbleId, out var goodData))
            {
                Debug.LogError($"GetBubbleShowGoodsIds cannot get bubbleData by sceneId {bubbleId}!");
                return new int[0];
            }

            // Takes up to BubbleShowCount ids from the end of the list, newest first. The array
            // always has that length and spare slots stay 0, e.g. [1, 2, 3] gives [3, 2, 1, 0].
            var dropIds = goodData.GoodsDrop.GetGoodsDropIds();
            var maxIndex = dropIds.Count - 1;
            var result = new int[BubbleShowCount];
            for (var i = 0; i < BubbleShowCount; i++)
            {
                var index = maxIndex - i;
                if (index < 0)
                    break;

                result[i] = dropIds[index];
            }

            return result;
        }

        public void ResetBubbleData(ulong bubbleId, IEnumerable<int> dropGoodsIds)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (!_bubbleDic.TryGetValue(sceneId, out var bubbleData))
            {
                Debug.LogError($"ResetBubbleData cannot get bubbleDataDic by sceneId {sceneId}!");
                return;
            }

            if (bubbleData.BubbleDic.TryGetValue(bubbleId, out var data))
            {
                data.SetGoodsDrop(dropGoodsIds);
                // UI bubbles that are waiting on a refresh event id get no BubbleRefresh here.
                if (data.Type == BubbleType.SceneBubble || data.WaitRefreshEventId == -1)
                {
                    _dispatcher.DispatchEvent((int) EventIdDef.BubbleRefresh, bubbleId);
                }
            }
            else
            {
                Debug.LogError($"ResetBubbleData cannot find bubble data by id {bubbleId}!");
            }
        }

        public bool DropBubbleData(ulong bubbleId, Vector2Int location, bool ignorFull = false)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (!_bubbleDic.TryGetValue(sceneId, out var bubbleData))
            {
                Debug.LogError($"DropBubbleData cannot get bubbleDataDic by sceneId {sceneId}!");
                return false;
            }

            var dropResult = false;
            if (bubbleData.BubbleDic.TryGetValue(bubbleId, out var data))
            {
                // The bubble is removed when its goods fit or ignorFull is set; otherwise it stays
                // and a no-space notice is shown. The return value is the DropGoods result, so
                // with ignorFull set a removed bubble can still report false.
                dropResult = _goodsModule.DropGoods(location, data.GoodsDrop);
                if (dropResult || ignorFull)
                {
                    bubbleData.BubbleDic.Remove(bubbleId);
                    _dispatcher.DispatchEvent((int) EventIdDef.BubbleDrop, bubbleId);
                    vFrame.Core.Loggers.Logger.Info("泡泡ID:" + bubbleId + " 已经掉落");
                }
                else
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                }
            }
            else
            {
                Debug.LogError($"DropBubbleData cannot find bubble data by id {bubbleId}!");
            }

            return dropResult;
        }

        public BubbleType GetBubbleType(ulong bubbleId)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            if (!_bubbleDic.TryGetValue(sceneId, out var bubbleData))
            {
                Debug.LogError($"GetBubbleType cannot get bubbleDataDic by sceneId {sceneId}!");
                // A missing scene or bubble is reported as UIBubble after logging.
                return BubbleType.UIBubble;
            }

            if (bubbleData.BubbleDic.TryGetValue(bubbleId, out var data))
            {
                return data.Type;
            }
            else
            {
                Debug.LogError($"GetBubbleType cannot find bubble data by id {bubbleId}!");
                return BubbleType.UIBubble;
            }
        }

        public bool DropBubbleDataByScene(int sceneId)
        {
            if (!_bubbleDic.TryGetValue(sceneId, out var bubbleData))
            {
                return false;
            }

            // Every bubble is dropped at the origin and the scene is emptied, whatever each
            // DropGoods returns. The result is true only if all drops succeed, and it is also true
            // for a scene with no bubbles.
            var dropResult = true;
            foreach (var pair in bubbleData.BubbleDic)
            {
                dropResult &= _goodsModule.DropGoods(Vector2Int.zero, pair.Value.GoodsDrop);
                _dispatcher.DispatchEvent((int) EventIdDef.BubbleDrop, pair.Key);
            }

            bubbleData.BubbleDic.Clear();

            return dropResult;
        }


        public void RemoveSceneBubble(int sceneId)
        {
            if (!_bubbleDic.TryGetValue(sceneId, out var data))
            {
                return;
            }

            // Only the bubbles are cleared; the scene entry and its BubbleMaxId stay, so later
            // indexes keep counting up.
            data.BubbleDic.Clear();
        }
    }
}
