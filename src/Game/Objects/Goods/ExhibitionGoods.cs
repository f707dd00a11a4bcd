/*
 * Drives a placed exhibition object on the map. On open, refresh or after a move, it rebuilds its
 * popups from entity properties. It shows an ad popup that ends at activation time plus continue
 * time, and greys the object while no production value is set. Otherwise it either shows a reward
 * and drop popup or checks once a second until that window has passed, then asks the goods module
 * to create goods. A click shows a tip naming a missing required goods, collects pending drops, or
 * opens the product dialog. The timer and ad popup are released on close.
 */
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Views;
using Hotfix.Game.Common;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.UI.Castle;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Exhibition;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Objects.Goods;

public class ExhibitionGoods : GoodsView
{
    private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
    private readonly GuideModule _guideModule = GetModule<GuideModule>();

    private AdPopupV1 _adPopupV1;

    private RewardShowDropPopup _rewardShowDropPopup;

    private Timer _timer;

    private GameObject _effUpgradeObj;

    private async UniTask UpdateAdPopup()
    {
        // The popup is created once and reused across updates; RecycleAdPopup clears the field, so
        // the next update builds a new one.
        if (null == _adPopupV1) _adPopupV1 = await CreateSubView<AdPopupV1>(UIObject);

        var endTime = Entity.GetLongProperty(EntityPropertyType.GoodsActivationTime);
        var continueTime = Entity.GetIntProperty(EntityPropertyType.GoodsContinueTime);
        // The popup receives the end of the window, activation time plus continue time; for
        // example, 1000 and 300 give 1300.
        var context = new AdPopupV1Context(endTime + continueTime, AdvertisingType.ExhibitionAd);
        await _adPopupV1.Refresh(context);
        _adPopupV1.SetVisible(true);

        // TileOrigin is in the parent's local space, so it is converted to a world point before
        // anchoring the popup.
        var position = Transform.parent.TransformPoint(Entity.TileOrigin);
        _adPopupV1.SetPanelPosition(position, GoodsDef.CenterOffset);
    }

    private void RecycleAdPopup()
    {
        _adPopupV1?.Recycle();
        _adPopupV1 = null;
    }

    public override async UniTask OnClick()
    {
        await base.OnClick();

        if (Entity.State == GoodsState.Unactivated) //未激活的物件不响应点击
            return;

        // Without a production value, the tip names the first required goods that the player does
        // not own enough of, taken from the level record's UpCondition.
        if (!IsActive())
        {
            var reacord = ExhibitionHallUtils.GetExhibitionLevelRecord(Entity.GetIntProperty(EntityPropertyType.Level), 1);
            var goodsName = GoodsUtils.GetGoodsName(GetContainerGoods(reacord.UpCondition));
            var tips = LocalizationUtils.GetLocalizedText("ID_EXHIBITION_NO_GOODS", goodsName);
            HotfixApp.Instance().GetUIManager().AddTextNotification(tips);
        }
        else if (IsShowRewardDropItems())
        {
            await OnClickDrop();
        }
        else
        {
            await OpenExhibitionLevelUpDialog();
        }
    }

    /// <summary>
    /// The string holds entries joined by '_', each "id|count". For "101|2_102|1" with one 101
    /// owned, FilterByGoodsId gives a count of 1, which is below 2, so 101 is returned. The result
    /// is 0 when every entry is satisfied or any entry fails to parse.
    /// </summary>
    private int GetContainerGoods(string needGoodsString)
    {
        var splitNeed = needGoodsString.Split('_');
        foreach (var goods in splitNeed)
        {
            var split = goods.Split('|');
            if (!int.TryParse(split[0], out var goodsId) || !int.TryParse(split[1], out var needNum))
                return 0;
            var goodsInfo = _goodsModule.FilterByGoodsId(goodsId);
            if (goodsInfo.Count < needNum)
                return goodsId;
        }

        return 0;
    }

    protected override int GetBindingDepth()
    {
        return 2;
    }

    protected override async UniTask<bool> OnOpen(object context)
    {
        await base.OnOpen(context);

        await Refresh();

        return true;
    }

    protected override async UniTask<bool> OnRefresh(object context = null)
    {
        await base.OnRefresh(context);

        await UpdateView();

        return true;
    }

    private async UniTask UpdateView()
    {
        // Stops any timer from a previous state and hides the drop popup before the branch below
        // picks a new state, so an old timer cannot create goods after the state changes.
        _timer?.Cancel();
        _rewardShowDropPopup?.SetVisible(false);

        await UpdateAdPopup();

        // The ad popup has already been updated, so an inactive object still shows it and is only
        // greyed; no timer or drop popup is started.
        if (!IsActive())
        {
            GoodsContent?.SetMaterial(GoodsMaterialType.NotBuilt);
            return;
        }

        GoodsContent?.SetMaterial(GoodsMaterialType.Normal);

        if (IsShowRewardDropItems())
            await OpenShowRewardDropPopup();
        else
            StartTimer();
    }

    private void StartTimer()
    {
        var continueTime = Entity.GetIntProperty(EntityPropertyType.GoodsContinueTime);
        var endTime = Entity.GetLongProperty(EntityPropertyType.GoodsActivationTime);
        var nowTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
        // When there is no activation time or the window is already over, goods are created at
        // once unless a reward flag or drops are pending. For example, with end 1000, continue 300
        // and now 1400, 1400 > 1300, so goods are created without a timer.
        if (endTime <= 0 || nowTime > endTime + continueTime)
        {
            // The reward check here treats any nonzero value as pending, while
            // IsShowRewardDropItems accepts only 1.
            if (Entity.GetIntProperty(EntityPropertyType.ExhibitionGoodsReward) != 0 ||
                (Entity.DropItems != null && !Entity.DropItems.IsEmpty()))
                return;

            _goodsModule.ExhibitionCreateGoods(Entity, false);

            return;
        }

        _timer?.Cancel();
        // Registers UpdateTimer at a one-second interval; UpdateTimer cancels it itself once the
        // window is over.
        _timer = Timer.Register(1.0f, UpdateTimer, null, true);
    }

    private void UpdateTimer()
    {
        var continueTime = Entity.GetIntProperty(EntityPropertyType.GoodsContinueTime);
        var endTime = Entity.GetLongProperty(EntityPropertyType.GoodsActivationTime);
        var nowTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
        // The window counts as over when now reaches the end exactly; with end 1000 and continue
        // 300, a tick at 1300 creates goods.
        if (endTime + continueTime > nowTime)
            return;

        _timer?.Cancel();
        _goodsModule.ExhibitionCreateGoods(Entity, false);
    }

    private bool IsActive()
    {
        return Entity.GetIntProperty(EntityPropertyType.GoodsInProductTime) > 0;
    }

    private bool IsShowRewardDropItems()
    {
        // There is something to collect when the reward flag is exactly 1 or DropItems is
        // non-empty.
        return Entity.GetIntProperty(EntityPropertyType.ExhibitionGoodsReward) == 1 ||
               (Entity.DropItems != null && !Entity.DropItems.IsEmpty());
    }

    private async UniTask OpenShowRewardDropPopup()
    {
        // The popup and its claim handler are bound only once; later calls just show, refresh and
        // reposition it.
        if (null == _rewardShowDropPopup)
        {
            _rewardShowDropPopup = await CreateSubView<RewardShowDropPopup>(UIObject, Entity);
            _rewardShowDropPopup.SetClientClaimedHandle(OnDropClickCallBack);
        }

        _rewardShowDropPopup.SetVisible(true);
        await _rewardShowDropPopup.Refresh();
        var position = Transform.parent.TransformPoint(Entity.TileOrigin);
        _rewardShowDropPopup.SetPanelPosition(position, GoodsDef.PopupOffsetHigh);
    }

    protected override void HideUI()
    {
        base.HideUI();

        _adPopupV1?.SetVisible(false);
        _rewardShowDropPopup?.SetVisible(false);
    }

    public override async UniTask MovingComplete()
    {
        await base.MovingComplete();

        await Refresh();
    }

    private async UniTask OnDropClickCallBack()
    {
        // Runs both as the popup's claim handler and after a successful drop, so a claim always
        // ends in a full view refresh.
        _goodsModule.ReceiveExhibitionGoodsReward(Entity);

        await Refresh();
    }

    private async UniTask OnClickDrop()
    {
        var level = Entity.GetIntProperty(EntityPropertyType.Level);
        // The production value is passed along with the level to look up the castle level reward.
        var gid = Entity.GetIntProperty(EntityPropertyType.GoodsInProductTime);
        if (Entity.GetIntProperty(EntityPropertyType.ExhibitionGoodsReward) == 1)
        {
            var reward = ExhibitionHallUtils.ParseCastleLevelReward(level, gid);
            if (reward.Length > 0)
                RewardUtils.AddRewardsV3(reward, EntityId);
        }

        // The flag is cleared before the drop attempt, whatever its outcome, so the level reward
        // cannot be granted twice.
        Entity.SetIntProperty(EntityPropertyType.ExhibitionGoodsReward, 0);
        // If DropGoods fails, the popup stays open and is refreshed, and a no-space notice is
        // shown.
        if (_goodsModule.DropGoods(Entity.Location, Entity.DropItems))
        {
            await OnDropClickCallBack();
            _rewardShowDropPopup.SetVisible(false);
        }
        else
        {
            await _rewardShowDropPopup.Refresh();
            HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
        }
    }

    private async UniTask OpenExhibitionLevelUpDialog()
    {
        await CreateTopView<ExhibitionProductDialog>(GetDestroyCancellationToken(), Entity);
    }

    public void PlayUpgradeEffect()
    {
        // The effect child is looked up once and cached. Toggling it off and then on restarts the
        // effect even if it is still active.
        if (null == _effUpgradeObj) _effUpgradeObj = TransformFind("Content/EFF_ZLGShengJi").gameObject;
        _effUpgradeObj.SetActive(false);
        _effUpgradeObj.SetActive(true);
    }

    protected override bool OnClose()
    {
        RecycleAdPopup();
        _timer?.Cancel();
        _timer = null;
        return base.OnClose();
    }
}
