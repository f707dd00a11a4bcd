/*
 * Enums for guide notifications: which hint kind is shown, and where the talk box sits.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Game.Modules.Guide;
using UnityEngine;

namespace Hotfix.Game.UI.Guide;

public enum NotificationType
{
    MergeTips = 1,//商品合成引导提示
    
    Box = 2,//箱子引导提示
}

public enum TalkPos
{
    BottomMiddle = 1,//下方中间
    
    RightBottom = 2,//右侧下方
}
