/*
 * Holds each praise entry's config record and done flag, plus a pending reward whose type, amount
 * and screen position drive the drop animation.
 */
using UnityEngine;
using XlsxConvert.Auto.CommentConf;

namespace Hotfix.Game.Modules.Praise
{
    /// <summary>
    /// 玩家评价的记录
    /// </summary>
    public class PraiseInfo
    {
        public CommentConf_Comment_Record Config;
        public bool State = false;
    }
    
    /// <summary>
    /// 记录要掉落的东西,方便掉落后移动动画
    /// </summary>
    public class PraiseReward
    {
        public int Type;
        public int Count;
        public Vector3 RewardTransform;
    }
}
