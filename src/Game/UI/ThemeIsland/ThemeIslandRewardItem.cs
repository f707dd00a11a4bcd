/*
 * Shows one theme task reward as an icon with a count and lets the player claim it once it is
 * available. SetData stores the award string, state, theme task id, slot index and callback, then
 * refreshes: ThemeTaskModule parses the award string into type, count and id, the icon is chosen
 * by reward type, and the icon is greyed once received. A click while Available marks the reward
 * Received both locally and in ThemeTaskModule, dispatches a ThemeIslandReward event with the
 * transform, id, type and count, and invokes the callback with false.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.ThemeIsland
{
    [Asset("Assets/Bundles/UI/UIView/ThemeIsLand/Prefabs/ThemeIslandRewardItem.prefab")]
    public class ThemeIslandRewardItem : UIItem
    {
        private readonly ThemeTaskModule _themeTaskModule = View.GetModule<ThemeTaskModule>();
        private string _data;
        private TaskState _state;
        private int _themeTaskId;
        private int _index;
        private Action<bool> _handler;
        /// <summary>
        /// These three are filled by GetRewardType before the first await in UpdateView, so they
        /// are already set when SetData returns and OnSelfClick reads them.
        /// </summary>
        private int _type = 0;
        private int _count = 0;
        private int _id = 0;

        [Component("TextCount")] public UIText TextCount;
        [GameObject("EFF_JiFenGlow1")] public GameObject Effect;

        [SubView("ItemIcon")]
        public ItemIcon ItemIcon;

        public void SetData(string award,TaskState state,int themeTaskId,int index,Action<bool> handler)
        {
            _data = award;
            _state = state;
            _themeTaskId = themeTaskId;
            _index = index;
            _handler = handler;
            UpdateView().Forget();
        }

        private async UniTaskVoid UpdateView()
        {
            _type = _themeTaskModule.GetRewardType(_data, out _count, out _id);
            var state = _themeTaskModule.GetAwardList(_themeTaskId)[_index].State;
            TextCount.text = _count.ToString();
            // The glow follows the state passed to SetData and is shown only for Available.
            Effect.SetActive(_state == TaskState.Available);
            // Reward types outside these four cases leave the icon unchanged but still get the
            // count text and grey state.
            switch ((RewardTypeDef)_type)
            {
                case RewardTypeDef.Diamond:
                {
                    // The icon context is built with an amount of 0; the amount itself is shown by
                    // TextCount.
                    ItemIconContext data = ItemIconContext.FromResource(ResourceType.Diamond, 0);
                    await ItemIcon.Refresh(data);
                    break;
                }
                case RewardTypeDef.Gold:
                {
                    ItemIconContext data = ItemIconContext.FromResource(ResourceType.Gold, 0);
                    await ItemIcon.Refresh(data);
                    break;
                }
                case RewardTypeDef.Power:
                {
                    ItemIconContext data = ItemIconContext.FromResource(ResourceType.Power, 0);
                    await ItemIcon.Refresh(data);
                    break;
                }
                case RewardTypeDef.Goods:
                {
                    ItemIconContext data = ItemIconContext.FromConfig(ItemIconType.Goods, _id, 0);
                    await ItemIcon.Refresh(data);
                    break;
                }
            }
            // Greying is applied only after the awaited icon refresh, so the refreshed icon
            // receives it.
            ItemIcon.SetGrayed(_state==TaskState.Received);
        }
        
        [ComponentEvent("/")]
        public void OnSelfClick()
        {
            if (_state != TaskState.Available)
            {
                return;
            }
            // The local state changes first, so a second click returns early before any event is
            // sent again.
            _state = TaskState.Received;
            _themeTaskModule.SetAwardState(_themeTaskId, _index, 0);
            ThemeRewardInfo themeRewardInfo = new ThemeRewardInfo()
            {
                RewardTransform = Transform,
                Id = _id,
                Type = _type,
                Count = _count
            };
            Singleton<GameApp>.Instance().GetEventDispatcher()
                .DispatchEvent((int)CustomEventTypeDef.ThemeIslandReward, themeRewardInfo);
            // The callback runs after the event dispatch; it is skipped when none was given.
            _handler?.Invoke(false);
        }
    }
}
