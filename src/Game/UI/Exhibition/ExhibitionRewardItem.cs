/*
 * One cell in the exhibition reward list. The parent calls Open with the GoodsEntity, SetData with
 * one reward entry, and then Refresh. UpdateView reads the stored reward fields and refreshes the
 * child ItemIcon with a config-based goods icon for goods rewards or a resource icon for other
 * types, so SetData has to come before Refresh.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Exhibition
{
    /// <summary>
    /// 展览大厅Item组件
    /// </summary>
    [Asset(Path.ExhibitionUITable + "ExhibitionRewardItem.prefab")]
    public class ExhibitionRewardItem : UIItem
    {
        [SubView("ItemIcon")]
        public Common.ItemIcon.ItemIcon ItemIcon;
        [Component("ImageReduce")]
        public Transform ImageReduce;
        [Component("ImageReduce/TextReduceTime")]
        public UIText TextReduceTime;
        
        //产品信息
        private GoodsEntity _goods;
        
        //物品类型
        private RewardTypeDef _rewardType;
        //物品ID或者是资源ID
        private int _rewardResourceId;
        //物品数量
        private int _rewardResourceCount;
        /// <summary>
        /// Keeps the entity passed by the parent; any other context leaves it null.
        /// </summary>
        protected override UniTask<bool> OnOpen(object context)
        {
            _goods = context as GoodsEntity;
            return base.OnOpen(context);
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            // The icon is rebuilt before the base refresh runs.
            await UpdateView();
            await base.OnRefresh(context);
            return true;
        }

        /// <summary>
        /// Only stores the three values; the icon does not change until Refresh runs.
        /// </summary>
        public void SetData(ExhibitionHallAddGoodsContext context)
        {
            _rewardType = context.RewardType;
            _rewardResourceId = context.ResourceId;
            _rewardResourceCount = context.ResourceNum;
        }

        private async UniTask UpdateView()
        {
            //如果是物品
            if (_rewardType == RewardTypeDef.Goods)
            {
                // For goods rewards the stored id is used as the goods config id.
                var context = ItemIconContext.FromConfig(ItemIconType.Goods,  _rewardResourceId);
                await ItemIcon.Refresh(context);
            }
            else
            {
                // Other reward types are mapped to a resource type, and that type alone picks the
                // icon.
                var context = ItemIconContext.FromResource(RewardUtils.GetResourceTypeByRewardType(_rewardType));
                await ItemIcon.Refresh(context);
            }
        }

        /// <summary>
        /// Chooses the largest unit the value reaches and truncates; a value of two Hours plus some
        /// Minutes passes 2 to the hour text.
        /// </summary>
        private string FormatString(long leftTime)
        {
            string overTime = "";
            if (leftTime >= TimeUtils.Day)
            {
                overTime = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_DAY",(int)(leftTime / TimeUtils.Day));
            }
            else if(leftTime >= TimeUtils.Hour)
            {
                overTime = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_HOUR",(int)(leftTime / TimeUtils.Hour));
            }
            else if(leftTime >= TimeUtils.Minute)
            {
                overTime = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_Min",(int)(leftTime / TimeUtils.Minute));
            }
            else
            {
                overTime = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_SECOND",leftTime);
            }
            return overTime;
        }
    }
}
