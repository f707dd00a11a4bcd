/*
 * Displays one main task (picture, required quantity and localized name) for the task id passed as
 * the open context, and can fly itself to a target position. PlayMoving plays the item animation
 * while it moves and shrinks the transform. When the move tween finishes, RefreshItem dispatches
 * MainTaskRefresh for this single task id, kills the remaining tweens on the transform and
 * recycles the item.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Task;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using Game;
using Hotfix.Common.Constant;

namespace Hotfix.Game.UI.Task
{
    [Asset("Assets/Bundles/UI/UIView/Task/Prefabs/TaskItem.prefab")]
    public class TaskItem : UIItem
    {
        private int _taskId;
        [Component("/")]
        public Animation TaskAni;
        [Component("Goods/ImageGoods")]
        public vFrame.UI.UIImage ImageGoods;
        [Component("Goods/TextCount")]
        public vFrame.UI.UIText TextCount;
        [Component("Goods/TextName")]
        public vFrame.UI.UIText TextName;
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a boxed int; any other type fails the cast.
            _taskId = (int) context;
            UpdateView();
            return true;
        }
        
        private void UpdateView()
        {
            var mainTaskModule = View.GetModule<MainTaskModule>();
            var taskInfo = mainTaskModule.GetTaskInfo(_taskId);
            mainTaskModule.SetMainTaskPhotoOffsetAndScale(ImageGoods.rectTransform,taskInfo.Info.Id);
            var str = View.GetModule<DailyTaskModule>().GetPath(taskInfo.Info.Icon);
            var skin = this.LoadAsset<Sprite>(str);
            ImageGoods.sprite = skin;
            TextCount.text = taskInfo.Info.Quantity.ToString();
            // A null or empty name shows blank text and skips the localization lookup.
            TextName.text = string.IsNullOrEmpty(taskInfo.Info.Name) ? "" : LocalizationUtils.GetLocalizedText(taskInfo.Info.Name);
        }

        public void PlayMoving(Vector3 endPosition, float duration = 0.5f)
        {
            TaskAni.Play("RenWuLingQu");
            var tween = Transform.DOMove(endPosition, duration);
            // Scales to 0.8 on x and y over the same duration as the move.
            Transform.DOScale(new Vector3(0.8f,0.8f,0f), duration);
            // The completion callback is attached only to the move tween; a scale tween still
            // running is stopped by DOKill in RefreshItem.
            tween?.OnComplete(RefreshItem);
        }

        public void RefreshItem()
        {
            var taskIds = new List<int>{_taskId};
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent((int) CustomEventTypeDef.MainTaskRefresh,
                new MainTaskRefreshData(){Ids = taskIds, IsAddNewTask = true});
            // Tweens are killed before Recycle so none keep acting on the transform after it is
            // recycled.
            Transform.DOKill();
            Recycle();
        }

        public Transform GetTransform()
        {
            return Transform;
        }

        public void SetTextName(bool isOpen)
        {
            TextName.gameObject.SetActive(isOpen);
        }
    }
}
