/*
 * Draws one theme task entry and handles its button. State decides the look: 0 shows only the
 * finished mark, 1 offers a claim, and any other value offers a go-to button. The dialog calls
 * Open with a ThemeTaskInfo, then SetHandler with the score icon position, a refresh callback and
 * a close callback. Claiming adds points, resets the task, refreshes the dialog and sends a ticket
 * flying to the score. The other action moves the camera to the task's goods and closes the
 * dialog.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using Game.Constant;

namespace Hotfix.Game.UI.ThemeIsland
{
    [Asset("Assets/Bundles/UI/UIView/ThemeIsLand/Prefabs/ThemeIslandItem.prefab")]
    public class ThemeIslandItem : UIItem
    {
        private ThemeTaskModule _themeTaskModule = View.GetModule<ThemeTaskModule>();
        private ThemeTaskInfo _data;
        private Vector3 _iconPosition;
        private Action<bool> _handler;
        private Func<UniTask> _closeHandler;

        [Component("ImageBG")]
        public UIImage ImageBg;

        [Component("TextName")]
        public UIText TextName;

        [Component("Reward/ImageReward")]
        public Transform ImageReward;

        [Component("Reward/TextCount")]
        public UIText TextCount;

        [Component("Reward")]
        public RectTransform Reward;

        [Component("TextProgress")]
        public UIText TextProgress;

        [GameObject("Button")]
        public GameObject Button;

        [Component("Button/TextRecv")]
        public UIText TextRecv;


        [GameObject("Finished")]
        public GameObject Finished;

        [SubView("ItemIcon")]
        public ItemIcon ItemIcon;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _data = (ThemeTaskInfo)context;
            // Not awaited. Everything before the icon refresh inside UpdateView runs before the
            // rebuild below, but the visibility and count settings after that await may run later.
            UpdateView().Forget();
            LayoutRebuilder.ForceRebuildLayoutImmediate(Reward);
            return true;
        }

        private async UniTaskVoid UpdateView()
        {
            // Claimable tasks (state 1) use frame 4; every other state uses frame 3.
            var imagePath = _data.State == 1
                ? "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyFrame4.png"
                : "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyFrame3.png";
            var sp = LoadAsset<Sprite>(imagePath);
            ImageBg.sprite = sp;
            TextName.SetLocalizeId(_data.ThemeTaskConfig.Description, _data.ThemeTaskConfig.Quantity);
            TextProgress.SetLocalizeId("ID_AWARD_PROGRESS", _data.Progress, _data.ThemeTaskConfig.Quantity);
            var reward = ItemIconContext.FromConfig(ItemIconType.Goods, _data.ThemeTaskConfig.Condition, 0);
            await ItemIcon.Refresh(reward);
            // True means the task is finished (state 0), which shows only the Finished mark.
            var state = _data.State == 0;
            Finished.SetActive(state);
            TextProgress.gameObject.SetActive(!state);
            Button.SetActive(!state);
            TextCount.gameObject.SetActive(!state);
            if (!state)
            {
                // Button art and label differ: state 1 gets the claim look, and other unfinished
                // states get the travel look.
                var spTemp = LoadAsset<Sprite>(_data.State == 1
                    ? "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyBtn1.png"
                    : "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyBtn4.png");
                Button.GetComponent<UIImage>().sprite = spTemp;
                var langId = _data.State == 1 ? "ID_TILI_GET" : "ID_TRAVEL_BUTTON_1";
                TextRecv.SetLocalizeId(langId);
            }
            // Set in every state, even when the count text is hidden.
            TextCount.text = _data.ThemeTaskConfig.Gold.ToString();
        }

        [ComponentEvent("Button", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonClick()
        {
            // Points are added and the task state set to 0 before the handler runs, so the
            // dialog's UpdateView reads the new totals; true makes it animate the score.
            if (_data.State == 1)
            {
                _themeTaskModule.AddPoint(_data.ThemeTaskConfig.ThemeTaskID, _data.ThemeTaskConfig.Gold);
                _themeTaskModule.SetThemeTaskInfo(_data.ThemeTaskConfig.Id, _data.ThemeTaskConfig.ThemeTaskID, 0);
                _themeTaskModule.SetAllRewardState(_data.ThemeTaskConfig.ThemeTaskID);
                _handler?.Invoke(true);

                // The ticket flies from this item's reward icon to the dialog's score icon. The
                // ThemeIsland tag is what the dialog's OnAddPoint checks on the completion event.
                var uiContext = new UIMaterialAddEventContext(ImageReward.position, _iconPosition,
                    "Assets/Bundles/UI/UIView/ThemeIsLand/Textures/CopyTicket.png", BubbleFromPart.ThemeIsland);
                Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIMaterialAdd, uiContext);
            }
            else
            {
                // The task's Condition serves as the goods id both for the icon and for the camera
                // target.
                Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ThemeMoveCameraToGoods, _data.ThemeTaskConfig.Condition);
                // Null until SetHandler has been called, in which case only the camera event is
                // sent.
                if (_closeHandler != null)
                    await _closeHandler();
            }
        }

        /// <summary>
        /// Called by the dialog after Open, giving the fly target, the dialog refresh and the
        /// dialog close.
        /// </summary>
        public void SetHandler(Vector3 iconPosition, Action<bool> handler, Func<UniTask> closeHandler)
        {
            _iconPosition = iconPosition;
            _handler = handler;
            _closeHandler = closeHandler;
        }
    }
}
