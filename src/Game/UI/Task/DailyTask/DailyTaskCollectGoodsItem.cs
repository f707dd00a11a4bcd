/*
 * Displays one daily-task collect entry. SetData only stores the count, target, state and task
 * record, so UpdateView must be called afterwards to push them into the finish mark, the two count
 * texts, the icon and the glow effect. The icon path comes from DailyTaskModule.GetPath and the
 * sprite is loaded asynchronously, so the glow is toggled only after that load has returned.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using View = Hotfix.Engine.Views.View;
using UnityEngine.UI;
using vFrame.UI;
using XlsxConvert.Auto.TaskConf;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Task;

namespace Hotfix.Game.UI.Task.DailyTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/DailyTask/Prefabs/DailyTaskCollectGoodsItem.prefab")]
    public class DailyTaskCollectGoodsItem : UIItem
    {
        private readonly Color _green = new Color(0.5568f, 0.9254902f, 0.2196078f);
        private readonly Color _white = new Color(1f, 1f, 1f);
        private int _allCount;
        private int _count;
        private TaskConf_task_Record _info;
        private bool _isLast;
        private int _state;

        [GameObject("ImageFinish")]
        public GameObject ImageFinish;

        [Component("Image")]
        public UIImage ImageIcon;

        [Component("Count/TextCount")]
        public UIText TextCount;

        [Component("Count/TextAllCount")]
        public UIText TextAllCount;

        [GameObject("EFF_TuBiaoGlow")]
        public GameObject Effect;
        
        public void SetData(bool isLast, int count, int allCount, int state, TaskConf_task_Record info)
        {
            _isLast = isLast;
            _count = count;
            _allCount = allCount;
            _state = state;
            _info = info;
        }

        public async UniTask UpdateView()
        {
            // The finish mark shows only in the TaskReceived state.
            var showFinish = _state == (int)TaskState.TaskReceived;
            // The glow is shown only in the TaskFinish state, which is checked separately from the
            // TaskReceived state that drives the finish mark.
            var isAvailable = _state == (int)TaskState.TaskFinish;
            ImageFinish.SetActive(showFinish);
            TextAllCount.text = _allCount.ToString();
            TextCount.text = _count.ToString();
            // The count turns white once it reaches the target, e.g. 3/3 or 4/3, and stays green
            // below it, e.g. 2/3.
            var color = _count >= _allCount ? _white : _green;
            TextCount.color = color;
            var str = View.GetModule<DailyTaskModule>().GetPath(_info.Icon);
            // ImageIcon keeps its previous sprite until this load returns.
            var sprite = await this.LoadAssetAsync<Sprite>(str);
            ImageIcon.sprite = sprite;
            Effect.SetActive(isAvailable);
        }
    }
}
