/*
 * Shows one current main task as an icon with its progress count, and opens MainTaskDialog with
 * that task when clicked. It is opened with a task id, looks the task up in MainTaskModule and
 * refreshes on MainTaskProgressUpdate events. It briefly shows its tag only when the event names
 * its own id. MainTaskItemUpdate events that add new tasks make the matching items visible and
 * play their animation, and SetShowState and PlayAnimation let other code hide items and play them
 * in.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Task;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;
using EventIdDef = Game.Constant.EventIdDef;

namespace Hotfix.Game.UI.Task.MainTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/MainTask/Prefabs/MainTaskItem.prefab")]
    public class MainTaskItem : UIItem
    {
        #region Fields
        
        [Component("/")]
        public CanvasGroup Group;
        
        [Component("/")]
        public Animation TaskAni;

        [Component("ImageGoods")]
        public UIImage ImageGoods;
        
        [Component("TextCount")]
        public UIText TextCount;

        [SubView("Tag")]
        public MainTaskTag Tag;
        
        /// <summary>
        /// These are static, so the modules are fetched once and shared by every item.
        /// </summary>
        private static readonly MainTaskModule MainTaskModule = View.GetModule<MainTaskModule>();
        private static readonly DailyTaskModule DailyTaskModule = View.GetModule<DailyTaskModule>();
        
        private int _taskId;
        private TaskInfo _data;

        #endregion
        
        #region Lifecycle

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _taskId = (int) context;
            _data = MainTaskModule.GetCurTaskById(_taskId);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            Tag.SetActive(false);
            MainTaskModule.SetMainTaskPhotoOffsetAndScale(ImageGoods.rectTransform,_data.Info.Id);
            var path = DailyTaskModule.GetPath(_data.Info.Icon);
            var sprite = LoadAsset<Sprite>(path);
            ImageGoods.sprite = sprite;
            TextCount.text = _data.Count + "/" + _data.Info.Quantity;
        }

        public async UniTask PlayAnimation(int aniIndex, int delayFrame = 0)
        {
            if (delayFrame > 0)
                await UniTask.DelayFrame(5, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            // The clip is chosen by index; for example, aniIndex 2 plays "YinDaoTanChuang2" on the
            // root Animation.
            TaskAni.Play($"YinDaoTanChuang{aniIndex}");
        }

        public void SetShowState(bool isShow)
        {
            // Alpha only hides the item visually; it keeps its place in the layout.
            Group.alpha = isShow ? 1 : 0;
        }
        #endregion

        #region EventComponent
        [Event(EventIdDef.MainTaskProgressUpdate)]
        public void OnTaskProgressUpdate(IEvent e)
        {
            // Every item receives this event; a non-int context or another task's id hides the tag
            // and leaves the item unchanged.
            var isSelf = e.GetContext() is int taskId && taskId == _taskId;
            Tag.SetActive(isSelf);
            // On a match, the tag shows and then hides itself again after its delay.
            Tag.PlaySelf(isSelf);
            if (!isSelf) return;
            _data = MainTaskModule.GetCurTaskById(_taskId);
            TextCount.text = _data.Count + "/" + _data.Info.Quantity;
        }

        [Event(EventIdDef.MainTaskItemUpdate)]
        public async UniTaskVoid OnMainTaskUpdate(IEvent e)
        {
            MainTaskRefreshData data;
            if (e.GetContext() is MainTaskRefreshData mainTaskRefreshData)
                data = mainTaskRefreshData;
            else return;
            // Only additions that include this task's id reveal the item and play clip 2.
            if (!data.IsAddNewTask || !data.Ids.Contains(_taskId)) return;
            SetShowState(true);
            await PlayAnimation(2);
        }
        #endregion

        #region UIEvent

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick)]
        public async UniTaskVoid OnSelfClick()
        {
            // The whole TaskInfo is passed as the context, which MainTaskDialog casts back when it
            // opens.
            await View.CreateTopView<MainTaskDialog>(GetDestroyCancellationToken(), _data);
        }

        #endregion

        public Transform GetTransform()
        {
            return Transform;
        }
    }
}
