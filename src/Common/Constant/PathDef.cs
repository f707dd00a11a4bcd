/*
 * Asset path constants for bundled UI textures, prefabs, materials, scenes and audio, plus tables
 * that pick a path by number or album type. Most directory constants end in a slash, so a file
 * name can be appended directly. AudioDir has no trailing slash, and neither do the paths in
 * FogDirs and GoodsDirs, so joining those needs a separator. FogDirs and GoodsDirs share the keys
 * 1, 2, 4 and 5, which their own comment ties to scene ids. The digit in each path follows its
 * key: key 4 gives Island4 and Goods4. There is no key 3, so a TryGetValue check is needed for any
 * unlisted id.
 */
using System.Collections.Generic;
using Hotfix.Game.Modules.PhotoAlbum;

namespace Hotfix.Common.Constant
{
    public static class PathDef
    {
        /// <summary>
        /// Equals UICommonRootDir plus "Textures/", the folder that AlbumIconDic's icon paths point
        /// into.
        /// </summary>
        public const string UICommonDir = "Assets/Bundles/UI/UICommon/Textures/";
        public const string UICommonRootDir = "Assets/Bundles/UI/UICommon/";

        public const string SceneDir = "Assets/Bundles/Scenes/";

        /// <summary>
        /// Unlike its neighbours, this ends without a slash. Appending a file name directly gives
        /// "Assets/Bundles/AudioX" rather than a path inside the folder.
        /// </summary>
        public const string AudioDir = "Assets/Bundles/Audio";
        
        /// <summary>
        /// A subfolder of ObjectsDir, holding goods prefabs under Goods/Prefabs.
        /// </summary>
        public const string GoodsObjectDir = "Assets/Bundles/Objects/Goods/Prefabs/";
        
        public const string ObjectsDir = "Assets/Bundles/Objects/";
        
        /// <summary>金币资源文件夹</summary>
        public const string CoinsDir = "Assets/Bundles/UI/UICommon/Coins/Texures/";
        
        /// <summary>弹窗纹理存放文件夹</summary>
        public const string PopupDir = "Assets/Bundles/UI/UIView/Popup/Textures/";
        
        /// <summary>活动纹理存放文件夹</summary>
        public const string ActivityDir = "Assets/Bundles/UI/UIView/Activity/Textures/";
     
        /// <summary>货物材质</summary>
        public const string GoodsMaterialDir = "Assets/Bundles/Objects/Goods/Materials/";
        
        /// <summary>Npc</summary>
        public const string NpcDir = "Assets/Bundles/UI/UICommon/Npc/";
        
        /// <summary>配方材质</summary>
        public const string RecipeMaterialDir = "Assets/Bundles/UI/UIView/Order/Materials/";
        public const string SettingSpriteDir = "Assets/Bundles/UI/UIView/Setting/Textures/";

        /// <summary>充值商店纹理文件夹</summary>
        public const string RechargeShopSpriteDir = "Assets/Bundles/UI/UIView/RechargeShop/Textures/";

        /// <summary>手动商店纹理文件夹</summary>
        public const string ManualShopSpriteDir = "Assets/Bundles/UI/UIView/ManualShop/Textures/";
        
        /// <summary>活动主图标精灵存放</summary>
        public const string ActivitySpriteDir = "Assets/Bundles/UI/UIView/Activity/Textures/Main/";
        
        /// <summary>活动content预制体</summary>
        public const string ActivityContentPrefabDir = "Assets/Bundles/UI/UIView/Activity/ActivityContent/Prefabs/";
        
        /// <summary>限时礼包预制体文件夹</summary>
        public const string TimeLimitGiftPrefabDir = "Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/";
        
        /// <summary>限时礼包精灵存放文件夹</summary>
        public const string TimeLimitGiftSpriteDir = "Assets/Bundles/UI/UIView/TimeLimitGift/Textures/";
        
        /// <summary>商店精灵存放文件夹</summary>
        public const string ShopSpriteDir = "Assets/Bundles/UI/UICommon/Shop/Textures/";
        
        /// <summary>剧情预制体地址</summary>
        public const string PlotCharacterPrefabDir = "Assets/Bundles/UI/UIView/Plot/Prefabs/PlotCharacters/";

        /// <summary>副岛纹理路径</summary>
        public const string ViceIsLandDir = "Assets/Bundles/UI/UICommon/ViceIsland/";

        /// <summary>土地解锁赠送存放文件夹</summary>
        public const string BuyLandSpriteDir = "Assets/Bundles/UI/UIView/BuyLandGift/Textures/";

        /// <summary>
        /// A full path to one material file rather than a folder, so nothing is meant to be
        /// appended to it.
        /// </summary>
        public const string DefaultGrayIconMaterialPath = "Assets/Bundles/UI/UICommon/ItemIcon/Materials/DefaultGrayIconMaterial.mat";
        
        /// <summary>Id为key值，value为素材地址</summary>
        public static readonly Dictionary<int, string> FogDirs = new Dictionary<int, string>
        {
            {1, "Assets/Bundles/Scenes/Home/Textures"}, 
            {2, "Assets/Bundles/Scenes/Island1/Textures"},
            {4, "Assets/Bundles/Scenes/Island4/Textures"},
            {5, "Assets/Bundles/Scenes/Island5/Textures"},
        };
        
        /// <summary>目前场景ID对应路径存在特殊情况，修改Id要一一对应</summary>
        public static readonly Dictionary<int, string> GoodsDirs = new Dictionary<int, string>
        {
            {1, "Assets/Bundles/Objects/Goods1/Textures"}, 
            {2, "Assets/Bundles/Objects/Goods2/Textures"},
            {4, "Assets/Bundles/Objects/Goods4/Textures"},
            {5, "Assets/Bundles/Objects/Goods5/Textures"},
        };

        /// <summary>
        /// Maps each album type to an icon file. Several types share a file: None and Activity both
        /// use CommonIcon7.png, ActBuilding reuses Building's CommonIcon2.png, and ActBox reuses
        /// TreasureChest's CommonIcon5.png. The three vice-island types use the CopyIcon files
        /// instead. An album type with no entry throws KeyNotFoundException when read through the
        /// indexer.
        /// </summary>
        public static readonly Dictionary<PhotoAlbumModule.PhotoAlbumType, string> AlbumIconDic =
            new Dictionary<PhotoAlbumModule.PhotoAlbumType, string>
            {
                {PhotoAlbumModule.PhotoAlbumType.Npc, "Assets/Bundles/UI/UICommon/Textures/CommonIcon1.png"},
                {PhotoAlbumModule.PhotoAlbumType.Building, "Assets/Bundles/UI/UICommon/Textures/CommonIcon2.png"},
                {PhotoAlbumModule.PhotoAlbumType.Crops, "Assets/Bundles/UI/UICommon/Textures/CommonIcon3.png"},
                {PhotoAlbumModule.PhotoAlbumType.ResourceTree, "Assets/Bundles/UI/UICommon/Textures/CommonIcon4.png"},
                {PhotoAlbumModule.PhotoAlbumType.TreasureChest, "Assets/Bundles/UI/UICommon/Textures/CommonIcon5.png"},
                {PhotoAlbumModule.PhotoAlbumType.Currencies, "Assets/Bundles/UI/UICommon/Textures/CommonIcon6.png"},
                {PhotoAlbumModule.PhotoAlbumType.Activity, "Assets/Bundles/UI/UICommon/Textures/CommonIcon7.png"},
                {PhotoAlbumModule.PhotoAlbumType.None, "Assets/Bundles/UI/UICommon/Textures/CommonIcon7.png"},
                {PhotoAlbumModule.PhotoAlbumType.ViceIslandCommon, "Assets/Bundles/UI/UICommon/Textures/CopyIcon1.2.png"},
                {PhotoAlbumModule.PhotoAlbumType.ViceIslandGeneral, "Assets/Bundles/UI/UICommon/Textures/CopyIcon2.2.png"},
                {PhotoAlbumModule.PhotoAlbumType.ViceIslandPrecious, "Assets/Bundles/UI/UICommon/Textures/CopyIcon3.2.png"},
                {PhotoAlbumModule.PhotoAlbumType.ActBuilding, "Assets/Bundles/UI/UICommon/Textures/CommonIcon2.png"},
                {PhotoAlbumModule.PhotoAlbumType.ActBox, "Assets/Bundles/UI/UICommon/Textures/CommonIcon5.png"},
            };
    }
}
