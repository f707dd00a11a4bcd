/*
 * Draws one day node on the daily reward track. The owner passes a day config record through
 * SetData and then calls UpdateView. UpdateView compares that day with DailyTaskModule's current
 * and finished days, which sets the goods icon, the finish marks, the glow, the line sprite and
 * the selection highlight. OnOpen only opens the base view, so SetData must come before
 * UpdateView.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using XlsxConvert.Auto.TaskConf;

namespace Hotfix.Game.UI.Task.DailyTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/DailyTask/Prefabs/DailyTaskRewardGoodsItem.prefab")]
    public class DailyTaskRewardGoodsItem : UIItem
    {
        private TaskConf_day_Record _data;

        
        private const string FinishLineImagePath = "Assets/Bundles/UI/UIView/Task/DailyTask/Textures/MissionProgress.png";
        private const string UnFinishLineImagePath = "Assets/Bundles/UI/UIView/Task/DailyTask/Textures/MissionProgress2.png";
        #region Path

        [Component("ImageLine")] public UIImage ImageLine;
        [GameObject("ImageBG")] public GameObject ImageBg;
        [GameObject("ImageSelected")] public GameObject ImageSelected;
        [GameObject("ImageFinish")] public GameObject ImageFinish;
        [SubView("ItemIcon")]
        public ItemIcon ItemIcon;
        [GameObject("EFF_TuBiaoGlow")]
        public GameObject Effect;
        #endregion

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        public void SetData(object context)
        {
            _data = (TaskConf_day_Record)context;
        }

        public async UniTaskVoid UpdateView()
        {
            var dailyTaskModule =GetModule<DailyTaskModule>();
            var day = dailyTaskModule.GetCurrentDay();
            var isOpenSelected = day == _data.Day;
            // A day counts as finished when the finished day is at or past it; for example, with
            // finished day 3, days 1 to 3 are finished and day 4 is not.
            var isFinish = dailyTaskModule.GetFinishDay() >= _data.Day;
            // Only the goods id is taken from the day's Prop string.
            var goodsId = dailyTaskModule.SubGoodsInfo(_data.Prop);
            var context = ItemIconContext.FromConfig(ItemIconType.Goods, goodsId);
            // A null ItemIcon skips the icon refresh, while the other parts are still updated.
            if(ItemIcon != null)
                await ItemIcon.Refresh(context);
            
            ImageFinish.SetActive(isFinish);
            ImageBg.SetActive(isFinish);
            // The glow shows only on days not yet finished.
            Effect.SetActive(!isFinish);
            
            // The finished line sprite is used only for finished days other than the current one;
            // for example, a finished current day 3 still gets the unfinished line.
            var path = isFinish && !isOpenSelected ? FinishLineImagePath : UnFinishLineImagePath;
            var bgImage = await LoadAssetAsync<Sprite>(path);
            ImageLine.sprite = bgImage;
            // The highlight marks the current day only while it is unfinished.
            ImageSelected.SetActive(isOpenSelected && !isFinish);
        }
    }
}
