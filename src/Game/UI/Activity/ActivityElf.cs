/*
 * A draggable UI object that stands for one activity bubble, identified by the ActivityElfContext
 * given to OnOpen. On each drag end it writes its local position into the matching bubble entry in
 * ActivityModule. A click converts its position from the scene camera into UI space and passes it,
 * with the context, to ActivityModule.AddActivity. OnRecycle shows the burst effect and then
 * recycles the object after a short delay.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Scenes.Board;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.UI.Popup;
using UnityEngine;

namespace Hotfix.Game.UI.Activity
{
    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivityElf.prefab")]
    public class ActivityElf: UIObject
    {
        private static readonly ActivityModule ActivityModule = View.GetModule<ActivityModule>();
        
        /// <summary>
        /// Set in OnOpen, and read by SaveLocalPosition and OnElfClick, so both depend on OnOpen
        /// having received an ActivityElfContext.
        /// </summary>
        private ActivityElfContext _elfContext;
        [Component("/")]
        public UIObjectMovement Movement = null;
        [GameObject("EFF_XiaoJingLingBaoKai")]
        public GameObject EffBoomObj = null;
        [GameObject("EFF_XiaoJingLingNew")]
        public GameObject EffElfObj = null;
        private bool _isDrag;
        private bool _isClick;

        protected override async UniTask<bool> OnOpen(object context)
        {
            _elfContext = context as ActivityElfContext;
            Movement.AddBeginDragEvent(() =>
            {
                _isDrag = true;
            });
            
            Movement.AddEndDragEvent(() =>
            {
                SaveLocalPosition();
                _isDrag = false;
            });

            return await base.OnOpen(context);
        }
        
        public void SaveLocalPosition()
        {
            // If the activity or its bubble is no longer in ActivityModule, the method returns
            // without storing anything.
            if (!ActivityModule.ActDic.TryGetValue(_elfContext.ActivityId, out var actObj))
            {
                return;
            }
            if (!actObj.BubbleDic.TryGetValue(_elfContext.BubbleId, out var progressBubble))
            {
                return;
            }
            var pos = Transform.localPosition;
            progressBubble.PosX = pos.x;
            progressBubble.PosY = pos.y;
            progressBubble.PosZ = 0;
        }
        
        public async UniTaskVoid OnRecycle()
        {
            EffBoomObj.SetActive(true);
            EffElfObj.SetActive(false);
            // The 800 ms wait lets the burst effect play. If the object is destroyed first, the
            // destroy token cancels the wait and Recycle is never reached.
            await UniTask.Delay(800, cancellationToken:GetDestroyCancellationToken());
            Recycle();
        }

        [ComponentEvent("/", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnElfClick()
        {
            // Clicks during a drag are ignored, and _isClick lets the click act only once.
            if (_isDrag || _isClick)
            {
                return;
            }
            _isClick = true;
            Movement.enabled = false;
            // The scene camera gives a screen point, and the UI camera turns it back into world
            // space so the target is where the elf appears; z is then fixed at 1.
            var endPos = GameApp.Instance().SceneCamera.WorldToScreenPoint(Transform.position);
            var endWorldPos = GameApp.Instance().UICamera.ScreenToWorldPoint(endPos);
            endWorldPos.z = 1;
            ActivityModule.AddActivity(_elfContext, endWorldPos);
        }
    }
}
