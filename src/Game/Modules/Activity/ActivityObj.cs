/*
 * Holds one activity's configuration and player progress, built either from a local config record
 * or from server ActData, with ActClass recording which constructor built it. Every public
 * constructor chains to the private one, which sets the shared display fields and parses the
 * '_'-separated scene lists. Each public constructor then adds the fields its source provides.
 * Server-built objects copy progress, paid state and the award list from CommActData, but only the
 * Sever and SeverNoLimit forms also fill the preview and time fields. After construction,
 * LoadServerBubble replaces the bubble set and CreateProgressBubble issues new ids above
 * BubbleMaxId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Clientproto;
using Game.Utils;
using XlsxConvert.Auto.ActivityConf;

namespace Hotfix.Game.Modules.Activity
{
    public class ActivityObj
    {
        /// <summary>
        /// Filled from the scenes string in the private constructor, in the order the ids appear
        /// there.
        /// </summary>
        public readonly List<int> SceneIds = new List<int>();
        public readonly int ActivityId;
        public readonly ActivityType ActType;
        public readonly ActivityClass ActClass;
        public readonly ActivityResourceType ResourceType;
        public readonly string Name;
        public readonly string PrefabPath;
        public readonly string Desc;
        /// <summary>
        /// CurProgress, HasPay and the two progress dictionaries start from CommActData for server
        /// activities and stay at their defaults for local records.
        /// </summary>
        public int CurProgress;
        public bool HasPay;
        public bool HasPopUp;
        public readonly int AwardListId;
        public readonly string ImageResources;
        public ActivityStateType State;
        public readonly int PayCost;
        public readonly string ResourceInfo;
        public readonly string TextInfo;
        public readonly Dictionary<int, bool> RecvProgresses = new Dictionary<int, bool>();
        public readonly Dictionary<int, bool> PayRecvProgresses = new Dictionary<int, bool>();

        /// <summary>
        /// Filled only by the server constructors, from CommActData.AwardList.
        /// </summary>
        public readonly List<CommActAward> AwardList = new List<CommActAward>();
        /// <summary>
        /// Highest bubble id issued or loaded so far; CreateProgressBubble increments it before
        /// use, so new ids start at BubbleMaxId + 1.
        /// </summary>
        public ulong BubbleMaxId;
        /// <summary>
        /// Keyed by bubble id; CreateProgressBubble sets each new bubble's Index equal to its key.
        /// </summary>
        public readonly Dictionary<ulong, ProgressBubble> BubbleDic = new Dictionary<ulong, ProgressBubble>();
        public long StartTime;
        /// <summary>
        /// OpenLevel, EndLevel, AwardListId and Time are set only from a local config record;
        /// server-built objects leave them at zero.
        /// </summary>
        public readonly int OpenLevel;
        public readonly int EndLevel;
        public readonly List<int> ActivitySceneIds = new List<int>();
        public readonly int Time;
        public long CloseTime;
        /// <summary>
        /// OpenTime, CloseTime and the preview fields below come from ActData in the Sever and
        /// SeverNoLimit constructors only; other objects keep defaults.
        /// </summary>
        public readonly long OpenTime;

        /// <summary>
        /// Returns 0 unless ActivityModule reports the type as an island type; otherwise returns
        /// the first activity scene id other than 1, e.g. [1, 7, 9] gives 7, while [1] or an empty
        /// list gives 0 through FirstOrDefault's default.
        /// </summary>
        public int GetIslandActivitySceneId()
        {
            if (!ActivityModule.IsActivityIslandType(ActType))
            {
                return 0;
            }

            var islandSceneId    = ActivitySceneIds.FirstOrDefault((int sceneId) =>
            {
                return sceneId != 1;
            });
            return islandSceneId;
        }
        public int GetActivitySceneId()
        {
            // Returns the first activity scene id, or 0 when the list is empty.
            if (ActivitySceneIds.Count > 0)
            {
                return ActivitySceneIds[0];
            }

            return 0;
        }

        public readonly long PreviewTime;
        public readonly string PreviewPrefab;
        public readonly string PreviewTip;
        public readonly string PreviewResource;
        public readonly string PreviewText;
        public readonly string Description;

        /// <summary>
        /// ActType is cast straight from the int, so a number with no named ActivityType member
        /// still produces a value without error.
        /// </summary>
        private ActivityObj(ActivityClass actClass, int activityId, int actType, string name, string prefabPath, string desc,
                            string imageResources, int payCost, string resourceInfo, string textInfo, ActivityResourceType resourceType,string scenes, string activitySceneIds)
        {
            ActClass = actClass;
            ActivityId = activityId;
            Name = name;
            ActType = (ActivityType) actType;
            // The config gives only a relative prefab name; PathUtils.Combine joins it to the
            // fixed activity prefab folder.
            PrefabPath = PathUtils.Combine("Assets/Bundles/UI/UIView/Activity/ActivityContent/Prefabs/", prefabPath);
            Desc = desc;
            ImageResources = imageResources;
            PayCost = payCost;
            ResourceInfo = resourceInfo;
            TextInfo = textInfo;
            ResourceType = resourceType;
            // Scene lists are '_'-separated and parsed as floats, then truncated to int, so "2.0"
            // gives 2; an empty string gives no ids.
            var arr = scenes.Split(new char[] {'_'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var t in arr)
            {
                SceneIds.Add((int) float.Parse(t, CultureInfo.InvariantCulture));
            }
            // The activity scene list follows the same rules; in either list a non-numeric token
            // throws FormatException and a null string throws NullReferenceException, aborting
            // construction.
            var arr2 = activitySceneIds.Split(new char[] {'_'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var t in arr2)
            {
                ActivitySceneIds.Add((int) float.Parse(t, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Builds a local activity from a config record; payCost is passed in by the caller rather
        /// than read from the record.
        /// </summary>
        public ActivityObj(ActivityConf_Activity_Record record, int payCost) :
            this(ActivityClass.Local, record.Id, record.Type, record.Name, record.PrefabPath, record.Describe,
                record.Resource, payCost,
                record.Resource1, record.Text1, (ActivityResourceType) record.Type1, record.Scene, record.ActivityScene)
        {
            Time = record.Time;
            AwardListId = record.Award;
            OpenLevel = record.LevelMin;
            EndLevel = record.LevelMax;
            var arr2 = record.ActivityScene.Split(new char[] {'_'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var t in arr2)
            {
                ActivitySceneIds.Add((int) float.Parse(t, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Builds a server activity: the private constructor takes PayCost from CommActData, then
        /// this body copies progress state and the preview and time fields.
        /// </summary>
        public ActivityObj(ActData act) : this(ActivityClass.Sever, act.ActId, act.ActType,
            act.Name,
            act.PrefabPath, act.Desc, act.Resource,
            act.CommActData.PayCost, act.Resource1,
            act.Text1, (ActivityResourceType) act.Type1, act.Scene, act.ActivityScene)
        {
            var commData = act.CommActData;
            CurProgress = commData.CurProgress;
            // The Dictionary copy constructor gives this object its own entries, so later edits to
            // these maps do not change CommActData's maps.
            RecvProgresses = new Dictionary<int, bool>(commData.RecvProgresses);
            PayRecvProgresses = new Dictionary<int, bool>(commData.PayRecvProgresses);
            HasPay = commData.HasPay;
            AwardList.AddRange(commData.AwardList);
            PreviewTime = act.ShowTime;
            OpenTime = act.OpenTime;
            CloseTime = act.EndTime;
            PreviewText = act.ShowText;
            PreviewResource = act.Advance;
            PreviewPrefab = act.PrefabPath1;
            PreviewTip = act.PreviewTipText;
            Description = act.Describe1;
        }

        /// <summary>
        /// Chosen over the single-argument overload by its int argument; it sets ActClass to
        /// SeverNoLimit and otherwise fills the same fields.
        /// </summary>
        public ActivityObj(ActData act, int noLimit) : this(ActivityClass.SeverNoLimit, act.ActId, act.ActType,
            act.Name,
            act.PrefabPath, act.Desc, act.Resource,
            act.CommActData.PayCost, act.Resource1,
            act.Text1, (ActivityResourceType) act.Type1, act.Scene, act.ActivityScene)
        {
            var commData = act.CommActData;
            CurProgress = commData.CurProgress;
            RecvProgresses = new Dictionary<int, bool>(commData.RecvProgresses);
            PayRecvProgresses = new Dictionary<int, bool>(commData.PayRecvProgresses);
            HasPay = commData.HasPay;
            AwardList.AddRange(commData.AwardList);
            PreviewTime = act.ShowTime;
            OpenTime = act.OpenTime;
            CloseTime = act.EndTime;
            PreviewText = act.ShowText;
            PreviewResource = act.Advance;
            PreviewPrefab = act.PrefabPath1;
            PreviewTip = act.PreviewTipText;
            Description = act.Describe1;
        }

        /// <summary>
        /// Chosen by its bool argument; it sets ActClass to Pernanment and copies progress and
        /// Description, leaving the preview, open and close times at their defaults.
        /// </summary>
        public ActivityObj(ActData act, bool isPernament) : this(ActivityClass.Pernanment, act.ActId, act.ActType,
            act.Name,
            act.PrefabPath, act.Desc, act.Resource,
            act.CommActData.PayCost, act.Resource1,
            act.Text1, (ActivityResourceType) act.Type1, act.Scene, act.ActivityScene)
        {
            var commData = act.CommActData;
            CurProgress = commData.CurProgress;
            RecvProgresses = new Dictionary<int, bool>(commData.RecvProgresses);
            PayRecvProgresses = new Dictionary<int, bool>(commData.PayRecvProgresses);
            HasPay = commData.HasPay;
            AwardList.AddRange(commData.AwardList);
            Description = act.Describe1;
        }

        //气泡数据.
        public void LoadServerBubble(ulong bubbleMaxId, IDictionary<ulong, ProgressBubble> bubbleDic)
        {
            // The max id is replaced even when the incoming set is empty, so later
            // CreateProgressBubble ids continue from the server's value.
            BubbleMaxId = bubbleMaxId;
            BubbleDic.Clear();
            if (bubbleDic.Count <= 0)
            {
                return;
            }

            // Entries are copied into the existing BubbleDic instead of keeping the caller's
            // dictionary, so later changes to either one do not affect the other.
            foreach (var item in bubbleDic)
            {
                BubbleDic.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Issues the next id and registers a bubble at the origin with the given progress, e.g.
        /// BubbleMaxId 5 creates bubble 6 and returns 6; Add throws if a loaded bubble already uses
        /// that key.
        /// </summary>
        public ulong CreateProgressBubble(int progressValue)
        {
            BubbleMaxId++;
            BubbleDic.Add(BubbleMaxId, new ProgressBubble()
            {
                Index    = BubbleMaxId,
                PosX     = 0.0f,
                PosY     = 0.0f,
                PosZ     = 0.0f,
                Progress = progressValue
            });
            return BubbleMaxId;
        }
    }
}
