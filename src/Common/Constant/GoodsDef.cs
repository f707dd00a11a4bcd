/*
 * Shared constants for goods objects: animation state names, popup and centering offsets, and
 * three tables. The tables turn a material kind into a .mat file name, a content kind into the
 * Type that implements it, and a goods type into the resource type it stands for.
 */
using System;
using System.Collections.Generic;
using Hotfix.Engine.UI.Components;
using Hotfix.Game.Objects.Goods;
using UnityEngine;

namespace Hotfix.Common.Constant
{
    public static partial class GoodsDef
    {
        public const string AnimationNameAppear = "Appear";
        public const string AnimationNameDisappear = "Disappear";
        public const string AnimationNameClick = "Click";
        public const string AnimationNameGlow = "Glow";
        public const string AnimationNameRedGlow = "RedGlow";
        
        public const int DefaultDelayRefreshTime = 1000;
        
        /// <summary>货物弹窗偏移量</summary>
        public static readonly Vector2 PopupOffset = new Vector2(138.5f, 118f);
        
        /// <summary>货物弹窗进度条%数偏移量</summary>
        public static readonly Vector2 PopupOffsetHigh = new Vector2(138.5f, 168f);
        
        /// <summary>物体弹窗居中偏移</summary>
        public static readonly Vector2 CenterOffset = new Vector2(138.5f, 0f);

        /// <summary>四格尺寸的物体偏移量</summary>
        public static readonly Vector2 FourTilePopupOffset = new Vector2(277f, 118f);
        /// <summary>
        /// This pairs with FourTilePopupOffset, which doubles PopupOffset's x from 138.5 to 277 and
        /// keeps y at 118. This field doubles CenterOffset's x the same way, but sets y to -50
        /// instead of keeping 0.
        /// </summary>
        public static readonly Vector2 FourTileCenterOffset = new Vector2(277f, -50f);
        
        /// <summary>3d场景下物体弹窗偏移</summary>
        public static readonly Vector2 CenterOffsetScene = new Vector2(1.385f, 0f);
        
        /// <summary>
        /// The values are bare file names with no folder, so a directory has to be joined in front
        /// before loading.
        /// </summary>
        public static readonly Dictionary<GoodsMaterialType, string> GoodsMaterials =
            new Dictionary<GoodsMaterialType, string>
            {
                {GoodsMaterialType.Normal, "GoodsMaterialNormal.mat"},
                {GoodsMaterialType.Locked, "GoodsMaterialLocked.mat"},
                {GoodsMaterialType.Unactivated, "GoodsMaterialUnactivated.mat"},
                {GoodsMaterialType.NotBuilt, "GoodsMaterialNotBuilt.mat"},
            };

        /// <summary>
        /// Maps a content kind to the class that implements it. Reading a kind not listed here
        /// through the indexer throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<GoodsContentType, Type> GoodsContentTypeMap =
            new Dictionary<GoodsContentType, Type>
            {
                {GoodsContentType.Image, typeof(ImageContent)},
                {GoodsContentType.Spine, typeof(SpineContent)},
                {GoodsContentType.Empty, typeof(EmptyContent)},
            };

        /// <summary>
        /// Only four goods types have a resource type; TryGetValue tests any other goods type
        /// without an exception. Note that MagicWand maps to ResourceType.Key rather than to a type
        /// of the same name.
        /// </summary>
        public static readonly Dictionary<GoodsTypeDef, ResourceType> GoodsTypeToResourceType =
            new Dictionary<GoodsTypeDef, ResourceType>
            {
                {GoodsTypeDef.MagicWand, ResourceType.Key},
                {GoodsTypeDef.GoldCoin, ResourceType.Gold},
                {GoodsTypeDef.Diamond, ResourceType.Diamond},
                {GoodsTypeDef.Power, ResourceType.Power},
            };
    }
}
