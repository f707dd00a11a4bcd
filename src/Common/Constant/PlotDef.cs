/*
 * Tuning values for the plot dialogue presentation: timings for character entry, exit, stage clear
 * and text reveal, plus the scale and tint that tell the highlighted character from a darkened
 * one. It also holds the table that turns a configured position number into a
 * PlotCharacterPosition flag value. The highlight and darken values come in pairs: full size with
 * white, and 0.8 scale with 0.4 gray.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// 剧情系统参数与配置定义
    /// </summary>
    public static class PlotDef
    {
        public const float CharacterEnterOffset = 400f;
        public const float CharacterEnterDuration = 0.8f;
        public const float CharacterLeaveDuration = 0.2f;
        public const float StageClearDuration = 0.2f;
        public const float CharacterChatSpeed = 0.03f;
        public const float CharacterBackScaleDuration = 0.1f;
        
        /// <summary>
        /// 同侧角色位置交换动画时长（秒）
        /// </summary>
        public const float CharacterPositionExchangeDuration = 0.1f;
        
        public const float ForwardTimeScale = 10;
        
        public static readonly Vector3 CharacterScaleHighlight = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// Z stays at 1, so only the x and y axes shrink to 80 percent.
        /// </summary>
        public static readonly Vector3 CharacterScaleDarken = new Vector3(0.8f, 0.8f, 1f);
        public static readonly Color CharacterColorHighlight = new Color(1f, 1f, 1f);
        public static readonly Color CharacterColorDarken = new Color(0.4f, 0.4f, 0.4f);
        
        //配置表内置默认角色
        public const string DefaultCharacter = "PlotNPC_1.prefab";
        
        public const string DefaultCharacterInstanceName = "PlotCharacter";
        
        /// <summary>
        /// Config numbers 1 to 6 map to a side flag combined with an offset. For example, 3 gives
        /// LeftRight, which is SideLeft 0x10000 with OffsetRight 3; masking that value with
        /// SideMask leaves SideLeft. Numbers outside 1 to 6 have no entry.
        /// </summary>
        public static readonly Dictionary<int, PlotCharacterPosition> ConfigPositionToCharacterPosition
                = new Dictionary<int, PlotCharacterPosition>()
                    {
                            { 1, PlotCharacterPosition.LeftMiddle },  { 2, PlotCharacterPosition.RightMiddle },
                            { 3, PlotCharacterPosition.LeftRight },   { 4, PlotCharacterPosition.RightLeft },
                            { 5, PlotCharacterPosition.LeftLeft },    { 6, PlotCharacterPosition.RightRight },
                    }; 
    }
}
