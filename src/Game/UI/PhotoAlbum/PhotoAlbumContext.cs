/*
 * Data and asset paths for the photo album UI. PhotoContext carries a root transform, a handbook
 * config record, a list of ids and an integer type. PhotoGoodsItemData holds the state of one item
 * slot. PhotoTabButtonAssetPath gives each tab category a selected and an unselected texture path,
 * and also holds shared icon, arrow, background and currency paths. Its nested Type enum lists the
 * tab categories.
 */
using System.Collections.Generic;
using UnityEngine;
using XlsxConvert.Auto.HandbookConf;

namespace Hotfix.Game.UI.PhotoAlbum;

public struct PhotoContext
{
    public RectTransform RootTransform;

    public HandbookConf_Handbook_Record DataConfig;

    /// <summary>
    /// List is a reference type, so every copy of this struct shares and can change the same list.
    /// </summary>
    public List<int> DataList;

    /// <summary>
    /// Stored as a plain int; nothing here ties it to PhotoTabButtonAssetPath.Type.
    /// </summary>
    public int Type;
}

/// <summary>
/// Per-item state for one album slot; as a value type, each item holds its own copy of these flags
/// and numbers.
/// </summary>
public struct PhotoGoodsItemData
{
    public int GoodsId;
    public int Index;
    public int Award;

    public bool IsHasQuestion; //是否有问号。

    public RectTransform Root;

    public int Type;

    public bool IsLast;

    public bool IsSelect;
    
    public bool IsCharacter;
}

/// <summary>
/// Tab textures come in pairs: the selected path ends in ".1" and the unselected path has no
/// suffix, except for the vice island tabs below.
/// </summary>
public static class PhotoTabButtonAssetPath
{
    /// <summary>
    /// An interpolated string with no holes is still a compile-time constant, so it can be used
    /// with const.
    /// </summary>
    public const string SelectedCharacter =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon1.1.png";

    public const string UnSelectedCharacter =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon1.png";

    public const string SelectedHouse =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon2.1.png";

    public const string UnSelectedHouse =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon2.png";

    public const string SelectedTree =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon3.1.png";

    public const string UnSelectedTree =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon3.png";

    public const string SelectedAx =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon4.1.png";

    public const string UnSelectedAx =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon4.png";

    public const string SelectedBox =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon5.1.png";

    public const string UnSelectedBox =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon5.png";

    public const string SelectedStar =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon6.1.png";

    public const string UnSelectedStar =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon6.png";

    public const string SelectedCoin =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon7.1.png";

    public const string UnSelectedCoin =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon7.png";
    
    /// <summary>
    /// Vice island tabs use CopyIcon textures, and their unselected variant ends in ".2" rather
    /// than having no suffix.
    /// </summary>
    public const string SelectedViceIslandCommon =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon1.1.png";

    public const string UnSelectedViceIslandCommon =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon1.2.png";
    
    public const string SelectedViceIslandGeneral =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon2.1.png";

    public const string UnSelectedViceIslandGeneral =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon2.2.png";
    
    public const string SelectedViceIslandPrecious =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon3.1.png";

    public const string UnSelectedViceIslandPrecious =
        $"Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon3.2.png";

    /// <summary>
    /// Single icons with no selected or unselected variant.
    /// </summary>
    public const string AxeIcon = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon8.png";

    public const string GetIcon = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon9.png";

    public const string NormalArrow = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/TaskArrow.png";

    public const string MaterialArrow =
        "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonBasket.png";

    /// <summary>
    /// Background pair for the selected and normal slot states.
    /// </summary>
    public const string SelectedBg = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonSelected.png";

    public const string UnSelectedBg = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonNormal.png";
    
    /// <summary>
    /// These three paths point into the goods object texture folder, not the album's own folder.
    /// </summary>
    public const string MagicWandPath = "Assets/Bundles/Objects/Goods1/Textures/hb_xx_001.png";

    public const string CoinPath = "Assets/Bundles/Objects/Goods1/Textures/hb_jb_002.png";

    public const string DiamondPath = "Assets/Bundles/Objects/Goods1/Textures/Hard2.png";
    
    /// <summary>
    /// Numbered from 0 in declaration order, so Character is 0, ViceIslandCommon is 7 and ActBox is
    /// 11; ActBuilding and ActBox have no texture pair in this class.
    /// </summary>
    public enum Type
    {
        Character,
        House,
        Tree,
        Ax,
        Box,
        Star,
        Coin,
        ViceIslandCommon,
        ViceIslandGeneral,
        ViceIslandPrecious,
        ActBuilding,
        ActBox,
    }
}
