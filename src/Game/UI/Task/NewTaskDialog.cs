/*
 * Shows a dialog listing newly obtained main tasks taken from a trigger result, then hands their
 * on-screen positions to the rest of the game when it closes. OnOpen reads the task ids, fills the
 * layout group with one TaskItem per id, and waits one second before the close button is accepted.
 * ItemEnabled opens each item with its id and records it by layout index. OnCloseClick reads those
 * records to build an index-to-position map, dispatches MainTaskLevelup with the ids and
 * positions, plays the close animation and recycles the panel.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using vFrame.Core.Singletons;
using Game;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.UI.Task
{
    [Asset("Assets/Bundles/UI/UIView/Task/Prefabs/NewTaskDialog.prefab")]
    [UIView("Dialog", animation: false, fullScreen: false)]
    [Sound(SoundIdDef.GetMainTask)]
    public class NewTaskDialog : UIPanel
    {
        private static readonly Vector2 LongAnchor = new Vector2(62.26f, 44.98f);
        private static readonly Vector2 LongSize = new Vector2(324.52f, 174.05f);
        private static readonly Vector2 ShortAnchor = new Vector2(55.61f, 44.98f);
        private static readonly Vector2 ShortSize = new Vector2(236.43f, 174.05f);
        /// <summary>
        /// Items keyed by layout index as they finish opening; only the first item recorded for an
        /// index is kept.
        /// </summary>
        private readonly Dictionary<int,TaskItem> _taskItems = new Dictionary<int, TaskItem>();
        private IUniversalTrigger _data;
        private List<int> _taskIds;
        /// <summary>
        /// Becomes true only after the one-second delay in OnOpen; until then close clicks are
        /// ignored.
        /// </summary>
        private bool _isClose;
        /// <summary>
        /// Set by the first accepted close click so further clicks during the close animation are
        /// dropped; reset on every open.
        /// </summary>
        private bool _isClick;
        
        [SubView("SafeArea/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<TaskItem> Content;
        [Component("SafeArea/HorizontalScrollView")]
        public RectTransform ScrollView;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Any context that is not an IUniversalTrigger, including null, makes the open report
            // failure.
            _data = context as IUniversalTrigger;
            _isClose = false;
            _isClick = false;
            if (_data == null)
            {
                return false;
            }
            
            // Ids come only from a UTRGetMainTask result; with any other result type _taskIds
            // keeps whatever value it already held.
            if (_data.GetResult() is UTRGetMainTask mainTask)
            {
                _taskIds = mainTask.TaskIds;
            }
            
            UpdateView();
            // Waits in scaled time on the Update loop and is cancelled with the panel's destroy
            // token, in which case _isClose is never set.
            await UniTask.Delay(1000, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            
            _isClose = true;
            return true;
        }

        private void UpdateView()
        {
            InitLayoutGroup();
        }
        


        private void InitLayoutGroup()
        {
            // The callbacks are registered before ItemCount is set and the rebuild runs, so the
            // items the rebuild creates go through ItemEnabled.
            Content.SetItemEnabledAction(ItemEnabled);
            Content.SetItemDisabledAction(ItemDisabled);
            // Keeping ItemCount equal to the id count keeps every index passed to ItemEnabled
            // inside _taskIds.
            Content.ItemCount = _taskIds.Count;
            Content.ForceRebuildItems();
        }

        private async UniTaskVoid ItemEnabled(TaskItem item, int index)
        {
            // The item receives its task id as the open context and is recorded only after Open
            // completes.
            await item.Open(_taskIds[index]);
            if (!_taskItems.ContainsKey(index))
            {
                _taskItems.Add(index,item);
            }
        }

        private void ItemDisabled(TaskItem item, int index)
        {
            
        }

        [ComponentEvent("ButtonClose")]
        public async UniTaskVoid OnCloseClick()
        {
            if (!_isClose)
            {
                return;
            }
            if (_isClick)
            {
                return;
            }
            _isClick = true;
            // Each recorded item's world position is captured now, before the close animation
            // moves the panel.
            var dir = new Dictionary<int, Vector3>();
            foreach (var v in _taskItems)
            {
                dir.Add(v.Key, v.Value.GetTransform().position);
            }
            // The payload carries both the full id list and the positions of the items that had
            // been recorded.
            var mainTaskLevelupEventContext = new MainTaskRefreshData()
            {
                Ids = _taskIds,
                IsAddNewTask = true,
                Transforms = dir
            };
            Singleton<GameApp>.Instance().GetEventDispatcher()
                .DispatchEvent((int)CustomEventTypeDef.MainTaskLevelup, mainTaskLevelupEventContext);

            // The panel is recycled only after the close animation has finished.
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
