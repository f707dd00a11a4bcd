/*
 * Wraps a MainTaskRewardItem that shows one resource type and amount, and on PlayAnim asks the
 * common effect system, through an OpenEffectCommon event, to play a reward effect starting at
 * this item's transform. SetData must run before PlayAnim, because the effect uses the stored type
 * and count.
 */
using Game;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Task.MainTask;
using UnityEngine;
using vFrame.Core.Singletons;

namespace Hotfix.Game.UI.Task
{
    [Asset("Assets/Bundles/UI/UIView/Task/Prefabs/TaskCompletedItem.prefab")]
    public class TaskCompletedItem : UIItem
    {
        [SubView("MainTaskRewardItem")] public MainTaskRewardItem Reward;
        private ResourceType _type;
        private int _count;

        public void SetData(ResourceType type,int count)
        {
            _type = type;
            _count = count;
            Reward.SetData(_type,_count);
        }

        public void PlayAnim()
        {
            var eventContext = new UIPlayEffectEventContext(Transform, 0);
            eventContext.ResourcesContexts.Add(new ResourcesContext(_type,_count));
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(
                (int) CustomEventTypeDef.OpenEffectCommon, eventContext);
        }
    }
}
