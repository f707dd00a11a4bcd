/*
 * Asset paths and data records for the theme island view. ThemeIslandImagePath lists textures for
 * buttons, frames, progress points, the scroll ticket and currencies. ThemeRewardContext describes
 * one reward step by its point value, the points before and after it, its index and its config
 * record. ThemeRewardInfo holds one reward's transform, id, type and count.
 */
using UnityEngine;
using XlsxConvert.Auto.ViceIsland;

namespace Hotfix.Game.UI.ThemeIsland;

public static class ThemeIslandImagePath
{
    public const string RecvBtnImagePath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyBtn1.png";

    public const string UnRecvBtnImagePath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyBtn4.png";

    public const string UnAvailableImageBgPath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyFrame3.png";

    public const string AvailableImageBgPath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyFrame4.png";

    /// <summary>
    /// The source lists left, right, then middle, but the file suffixes run .2 for left, .3 for
    /// middle and .4 for right.
    /// </summary>
    public const string LeftNormalPointPath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress4.2.png";

    public const string RightNormalPointPath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress4.4.png";

    public const string MiddleNormalPointPath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress4.3.png";

    public const string FinishedPointPath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress1.png";

    public const string FinalFinishedPointPath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyProgress3.png";
    
    public const string ScrollImagePath =
        "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyTicket.png";

    /// <summary>
    /// Same coin and diamond paths as MainTaskImagePath, so a change to these files must be made in
    /// both places.
    /// </summary>
    public const string CoinPath =
        "Assets/Bundles/UI/UICommon/Textures/Coin.png";

    public const string DiamondPath =
        "Assets/Bundles/UI/UICommon/Textures/Diamond.png";

    public const string PowerPath =
        "Assets/Bundles/UI/UICommon/Textures/Energy.png";
}

public struct ThemeRewardContext
{
    /// <summary>
    /// Point values for this step and its neighbours; IsFirst and IsLast mark the two ends of the
    /// sequence.
    /// </summary>
    public int PrePoint;
    public int NextPoint;
    public int Point;
    public int Index;

    public bool IsLast;

    public bool IsFirst;

    // 配置
    public ViceIsland_ThemeTaskAward_Record Config;
}

public struct ThemeRewardInfo
{
    public Transform RewardTransform;

    public int Id;
    public int Type;
    public int Count;
}
