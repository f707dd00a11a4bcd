/*
 * Consumable map object that grants unlimited energy. On open, it loads the config record by
 * ConfigId, whose Time sets both the popup and the amount granted. The popup shows only while the
 * entity is Normal. The first click creates a confirm dialog; confirming adds the time through the
 * scene module, dispatches a use event, removes the goods and plays a disappear animation. _isUse
 * blocks repeat use.
 */
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.Unlimited;

namespace Hotfix.Game.Objects.Goods;

public class UnlimitedEnergyGoods : GoodsView
{
    private UnlimitedEnergyPopup _popup;
    private UseUnlimitedEnergyDialog _dialog;
    private readonly SceneModule _sceneModule = GetModule<SceneModule>();
    private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
    private Unlimited_Unlimited_Record _unlimitedRecord;
    private bool _isUse;

    protected override async UniTask<bool> OnOpen(object context)
    {
        // If the base open fails, the record is never loaded and false is returned.
        if (!await base.OnOpen(context))
            return false;

        var config = Entity.GetIntProperty(EntityPropertyType.ConfigId);
        _unlimitedRecord = GameApp.Instance().GetConfigReader().GetRecord<Unlimited_Unlimited_Record>("Id", config);
        await OpenUnlimitedPopup();
        return true;
    }

    protected override async UniTask<bool> OnRefresh(object context = null)
    {
        await base.OnRefresh(context);
        await OpenUnlimitedPopup();
        return true;
    }

    protected override bool OnClose()
    {
        _popup?.Recycle();
        _dialog?.Recycle();
        return base.OnClose();
    }

    protected override void HideUI()
    {
        base.HideUI();
        _popup?.SetVisible(false);
    }

    public override async UniTask MovingComplete()
    {
        await base.MovingComplete();

        await OpenUnlimitedPopup();
    }

    private async UniTask OpenUnlimitedPopup()
    {
        // Any state other than Normal hides an existing popup instead of showing it.
        if (Entity.State != GoodsState.Normal)
        {
            _popup?.SetVisible(false);
            return;
        }

        if (null == _popup)
            _popup = await CreateSubView<UnlimitedEnergyPopup>(UIObjectHigh, _unlimitedRecord.Time);
        var position = Transform.parent.TransformPoint(Entity.TileOrigin);
        _popup.SetPanelPosition(position, GoodsDef.PopupOffset);
        _popup.SetVisible(true);
    }

    public override async UniTask OnClick()
    {
        if (_isUse)
            return;

        var typeId = Entity.GetIntProperty(EntityPropertyType.GoodsId);
        await base.OnClick();
        // The dialog is created only while _dialog is null, so once it exists a later click does
        // not create another one.
        if (null == _dialog)
        {
            _dialog = await CreateTopView<UseUnlimitedEnergyDialog>(GetDestroyCancellationToken());
            _dialog.SetOnOkClickListener(UseUnlimitedEnergy);
        }
    }

    private void UseUnlimitedEnergy()
    {
        if (_isUse)
            return;

        // The flag is set before the grant so re-entrant confirms are ignored, and it is reset on
        // failure so the player can try again.
        _isUse = true;
        // Time is multiplied by 60, so a Time of 30 passes 1800.
        var seconds = _unlimitedRecord.Time * 60;
        if (!_sceneModule.AddUnlimitedPowerTime(seconds, 800))
        {
            _isUse = false;
            return;
        }

        // The event is dispatched before the goods are removed, so listeners receive the entity
        // while it is still placed.
        GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEventType.GoodsUseUnlimitedEnergy, Entity);
        _goodsModule.RemoveSingleGoods(Entity, false);
        GoodsContent.PlayAnimation("Disappear");
    }

    protected override int GetBindingDepth()
    {
        return 2;
    }
}
