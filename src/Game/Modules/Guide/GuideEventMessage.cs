/*
 * Plain payload types that guide code sends to other systems. They cover hiding parts of the home
 * page, switching goods views between normal and guide states, moving goods to another layer, and
 * blocking moves on given grids. IsReset marks a message that undoes an earlier one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Game.Modules.Guide
{
    /// <summary>
    /// Has no members.
    /// </summary>
    public class GuideEventMessage
    {
  
    }
    
    public class GuideHideMainHomePageMessage
    {
        public readonly bool IsHide;
        public readonly HideUIPosition UIPosition;
        public GuideHideMainHomePageMessage(bool isHide, int hideUIPosition)
        {
            IsHide = isHide;
            // Any int is cast to HideUIPosition without a range check.
            UIPosition = (HideUIPosition)hideUIPosition;
        }
    }
    

    public class GuideChangedGoodsViewState
    {
        public bool IsNormalState;
        public List<ulong> Goods;
        public List<ulong> FreeMoveGoods;
        public GuideChangedGoodsViewState(bool isNormalState, List<ulong> goods, List<ulong> freeMoveGoods)
        {
            IsNormalState = isNormalState;
            // Both lists are kept by reference, so later changes by the sender show through.
            Goods = goods;
            FreeMoveGoods = freeMoveGoods;
        }
    }

    public class GuideChangeGoodsLayerMessage
    {
        public bool IsReset;
        public List<ulong> Eids;
        public int ChangeLayerType;
        
        public GuideChangeGoodsLayerMessage(bool isReset, List<ulong> eids, int changeLayerType)
        {
            IsReset = isReset;
            // Eids is stored as given and may be null.
            Eids = eids;
            ChangeLayerType = changeLayerType;
        }
    }
    
    public class GuideBanGoodsMovingMessage
    {
        public bool IsReset;
        public List<Vector2Int> Grids;

        public GuideBanGoodsMovingMessage(bool isReset, List<Vector2Int> grids)
        {
            IsReset = isReset;
            // Grids is stored by reference, with no copy or null check.
            Grids = grids;
        }
    }
}
