/*
 * Names the UI layers as strings and converts screen points into local positions on a layer's
 * canvas. Window, Dialog and Guide count as stack layers through IsInLayer, and the other levels
 * do not. GetLocalPositionByScreenCenter passes a cached center point to
 * GetLocalPositionByScreenPoint. That method fetches the layer's canvas from the UI manager, picks
 * a camera by layer, converts the point and then flattens z.
 */
using System.Collections.Generic;
using Game;
using Hotfix.Engine;
using UnityEngine;
using GameApp = Game.GameApp;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Hotfix.Common.Constant
{
    public static partial class UIDef
    {
    /// <summary>
    ///  UI层级定义
    /// </summary>
    public static class UILevel
    {
        /// <summary>
        /// Levels are plain strings, so checks such as uiLevel == Object compare by ordinal string
        /// equality.
        /// </summary>
        public const string Undefined = "Undefined";

        /// <summary>
        /// 缓存层级
        /// </summary>
        public const string Cache = "Cache";

        /// <summary>
        /// 层级
        /// </summary>
        public const string Layer = "Layer";

        /// <summary>
        /// 窗口界面层 当新建一个窗口界面层时,上一个界面层被切换到底层缓存
        /// </summary>
        public const string Window = "Window";

        /// <summary>
        /// 对话框层
        /// </summary>
        public const string Dialog = "Dialog";

        /// <summary>
        /// 引导层
        /// </summary>
        public const string Guide = "Guide";

        /// <summary>
        /// 提示层
        /// </summary>
        public const string Notification = "Notification";

        /// <summary>
        /// 加载层
        /// </summary>
        public const string Loading = "Loading";

        /// <summary>
        /// 物体层
        /// </summary>
        public const string Object = "Object";

        /// <summary>
        /// 物体上层
        /// </summary>
        public const string ObjectHigh = "ObjectHigh";

        /// <summary>
        /// 游戏物体绑定的UI（在UILevel.Object层，要处理Z深度，需要放置在远离摄像机的一侧。当在此层时，预制体初始Z定位为1000，相当于放在物体层远离摄像机的一侧）
        /// </summary>
        public const string FloatUIObject = "FloatUIObject";

        /// <summary>
        /// 哪些层是入栈层级，不是入栈层级则会查找上一级入栈界面添加遮罩，对于半透明界面，不会添加入栈遮罩。
        /// <para>1.基础界面，对应的预制体状态应为：MaskType ＝ Black，AlphaDepending ＝ false</para>
        /// <para>2.半透明界面，对应的预制体状态应为：MaskType ＝ Transparent，AlphaDepending ＝ false</para>
        /// </summary>
        private static readonly List<string> InLayerLevels = new List<string>() { Window, Dialog, Guide };

        /// <summary>
        /// 是否是入栈层级
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public static bool IsInLayer(string level) => InLayerLevels.Contains(level);

        /// <summary>
        /// Computed once, when UILevel is first used, from the screen size at that moment; a later
        /// change of resolution or orientation does not update it.
        /// </summary>
        private static readonly Vector3 ScreenCenterPoint = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);

        /// <summary>
        /// 根据屏幕中心点获取UI层级的本地坐标
        /// </summary>
        public static Vector3 GetLocalPositionByScreenCenter(string uiLevel)
        {
            return GetLocalPositionByScreenPoint(uiLevel, ScreenCenterPoint);
        }

        /// <summary>
        /// 根据屏幕点获取UI层级的本地坐标
        /// </summary>
        public static Vector3 GetLocalPositionByScreenPoint(string uiLevel, Vector2 screenPoint)
        {
            var canvas = HotfixApp.Instance().GetUIManager().GetCanvasByViewLevel(uiLevel);
            // The Object layer is measured against the scene camera, and every other layer against
            // the UI camera.
            var camera = uiLevel == Object
                    ? GameApp.Instance().SceneCamera
                    : GameApp.Instance().UICamera;
            // The screen point, whose z is 0 after the conversion from Vector2, becomes a world
            // point through the camera and then a point in the canvas's local space.
            var pos = canvas.InverseTransformPoint(camera.ScreenToWorldPoint(screenPoint));
            // Depth is zeroed so the returned position lies on the canvas plane, whatever distance
            // the camera conversion produced.
            pos.z = 0f;
            return pos;
        }
    }
    }
}
