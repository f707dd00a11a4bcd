/*
 * Holds the state of one bubble: its content type, local position, a fixed index and refresh event
 * id, whether it belongs to another scene, and an optional goods drop. The index and event id are
 * set only in the constructor, while the other fields can change afterward, either directly or
 * through the setters.
 */
using System.Collections.Generic;
using Hotfix.Game.Entities;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Hotfix.Game.Modules.Bubble
{
    public class BubbleContext
    {
        public BubbleType Type;         // 气泡内容类型
        public Vector3 LocalPosition;   // 气泡本地位置
        
        public readonly ulong BubbleIndex;  // 气泡索引
        public readonly int WaitRefreshEventId;  // 等待刷新事件ID
        public bool IsOtherSceneFlag;       // 碰撞的是否是其它场景的气泡
        /// <summary>
        /// Stays null until one of the SetGoodsDrop overloads runs, and each call replaces the
        /// previous drop rather than adding to it.
        /// </summary>
        public GoodsDrop GoodsDrop;
        public BubbleContext(BubbleType type, ulong bubbleIndex, int waitRefreshEventId, Vector3 localPosition, bool isOtherScene = false)
        {
            Type = type;
            BubbleIndex = bubbleIndex;
            WaitRefreshEventId = waitRefreshEventId;
            LocalPosition = localPosition;
            IsOtherSceneFlag = isOtherScene;
        }

        public void SetBubbleType(BubbleType type)
        {
            Type = type;
        }
        
        public void SetOtherSceneFlag(bool isOtherScene)
        {
            IsOtherSceneFlag = isOtherScene;
        }

        public void SetGoodsDrop(IEnumerable<int> goodsIds)
        {
            GoodsDrop = new GoodsDrop(goodsIds);
        }
        
        public void SetGoodsDrop(IEnumerable<GoodsDropItem> dropItems)
        {
            GoodsDrop = new GoodsDrop(dropItems);
        }
    }
}
