/*
 * Shows one reward slot of an activity, either on the free track or, when the bottom flag is set,
 * on the paid track, and keeps its look in step with the activity data. OnOpen reads the activity
 * id, slot index and track flag from its context and looks up the activity object and award entry.
 * ResetUi then hides everything and turns on exactly one of the over, normal or lock layers,
 * recording that choice in _type. The claim button only dispatches an event carrying the activity
 * id. _type later decides whether the fly-to-bubble event makes this slot spawn a material
 * animation, and the tip buttons open a description dialog for unlimited-time goods.
 */
using System;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Dialog;
using UnityEngine;
using vFrame.Core.Singletons;
using vFrame.UI;
using Hotfix.Game.Modules.Activity;
using XlsxConvert.Auto.Unlimited;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.UI.Activity
{
    public class ActivityAwardItem : UIItem
    {
        [Component("NormalContent/Image")]
        public UIImage NormalImage;
        [Component("OverContent")]
        public UIImage OverImage;
        [Component("LockContent")]
        public UIImage LockImage;

        [GameObject("NormalContent")]
        public GameObject NormalContent;
        [GameObject("OverContent")]
        public GameObject OverContent;
        [GameObject("LockContent")]
        public GameObject LockContent;

        [GameObject("NormalContent/WaitContent")]
        public GameObject WaitEffect;

        [GameObject("ButtonTip")]
        public GameObject NormalTipObj;//顶层的Tip
        [GameObject("OverContent/ButtonTip")]
        public GameObject OverTipObj;//领取完后的Tip

        [Component("NormalContent/ButtonReceive")]
        public UIButton Button;
        [Component("Num")]
        public UIText Num;

        [Component("NormalContent")]
        public Animation Ani;

        private int _activityId;
        private int _curIndex;
        private bool _isBottom;
        private ActivityObj _actObj;
        private CommActAward _actAward;
        /// <summary>
        /// State last chosen by ResetUi, one of Over, Waiting, Normal or Lock; only Waiting lets
        /// ShowEffect emit the fly animation.
        /// </summary>
        private ActivityAwardType _type;
        private readonly ActivityModule _activityModule = View.GetModule<ActivityModule>();
        
        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a Tuple<int,int,bool> of activity id, award index and paid-track
            // flag; any other type leaves tuple null, and the next line then throws.
            var tuple = context as Tuple<int, int, bool>;
            _activityId = tuple.Item1;
            _curIndex = tuple.Item2;
            _isBottom = tuple.Item3;

            // Indexing throws if the activity id is not a key of ActDic or the index is outside
            // AwardList.
            _actObj = _activityModule.ActDic[_activityId];
            _actAward = _actObj.AwardList[_curIndex];
            
            ResetUi();
            return base.OnOpen(context);
        }

        private void ResetUi()
        {
            // Clearing every layer first means only the branch below decides what is visible, so a
            // reused item never keeps layers from its previous state.
            ResetAll();
            SetSprite();

            // The paid track reads PayAmount and PayAward, the free track Amount and Award; for
            // example, PayAmount 3 on the bottom row shows "x3".
            var num = _isBottom ? _actAward.PayAmount : _actAward.Amount;
            Num.text = $"x{num}";

            bool isUnlimitedIcon = false;
            var goodsId = _isBottom ? _actAward.PayAward : _actAward.Award;
            var goodConfig = GoodsUtils.GetGoodsConfig(goodsId);
            if (goodConfig != null)
            {
                // Only goods whose config type is UnlimitedTime get a visible tip button, which
                // matches the check in OnButtonTipClick.
                if (goodConfig.GoodType == (int)GoodsTypeDef.UnlimitedTime)
                {
                    isUnlimitedIcon = true;
                }
            }

            //已经领取过的
            if ((!_isBottom && _actObj.RecvProgresses.ContainsKey(_curIndex)) || (_isBottom && _actObj.PayRecvProgresses.ContainsKey(_curIndex)))
            {
                // Claimed state: the index is a key in RecvProgresses for the free track, or in
                // PayRecvProgresses for the paid track. The tip moves to the copy inside the over
                // layer.
                OverContent.SetActive(true);
                OverTipObj.SetActive(isUnlimitedIcon);
                NormalTipObj.SetActive(false);
                _type = ActivityAwardType.Over;
            }
            else
            {
                NormalTipObj.SetActive(isUnlimitedIcon);
                OverTipObj.SetActive(false);
                // Free rewards are always unlocked, while paid rewards unlock only once HasPay is
                // set; otherwise the lock layer shows.
                if (!_isBottom || _actObj.HasPay)
                {
                    //已解锁，有未领取，进度满足
                    NormalContent.SetActive(true);
                    // The slot is claimable when current progress reaches the award's threshold;
                    // for example, CurProgress 50 with Progress 50 enables the button and the
                    // waiting effect.
                    if (_actObj.CurProgress >= _actAward.Progress)
                    {
                        Button.interactable = true;
                        WaitEffect.SetActive(true);
                        //播动画
                        _type = ActivityAwardType.Waiting;
                        
                        var typeDef = GoodsUtils.GetGoodsType(_isBottom ? _actAward.PayAward : _actAward.Award);
                        // Treasure boxes and seed packages play HuoDongBaoXiangDH, and every other
                        // goods type plays HuoDongTuBiaoDH.
                        var aniName = typeDef == GoodsTypeDef.TreasureBox || typeDef == GoodsTypeDef.SeedsPackage ? "HuoDongBaoXiangDH" : "HuoDongTuBiaoDH";
                        Ani.Play(aniName);
                    }
                    else
                    {
                        //已解锁，未领取，进度不满足
                        _type = ActivityAwardType.Normal;
                    }
                }
                else
                {
                    LockContent.SetActive(true);
                    _type = ActivityAwardType.Lock;
                }
            }
        }
        
        /// <summary>
        /// Puts the item into a neutral state with all layers hidden, the animation stopped and the
        /// button disabled. The tip objects are left alone here because both branches of ResetUi
        /// set them.
        /// </summary>
        private void ResetAll()
        {
            NormalContent.SetActive(false);
            LockContent.SetActive(false);
            OverContent.SetActive(false);
            WaitEffect.SetActive(false);
            Ani.Stop();
            Button.interactable = false;
        }
        
        private void SetSprite()
        {
            // One sprite, chosen by track, is shared by the normal, over and lock images, so the
            // icon looks the same in every state.
            var sprite = LoadAsset<Sprite>(GoodsUtils.GetGoodsResourcesPath(_isBottom ? _actAward.PayAward : _actAward.Award));

            NormalImage.sprite = sprite;
            OverImage.sprite = sprite;
            LockImage.sprite = sprite;
        }
        
        [ComponentEvent("NormalContent/ButtonReceive", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public void ClickButton()
        {
            // The event carries only the activity id, not the slot index or the track.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ActivityAwardReceiver, _activityId);
        }
        
        [ComponentEvent("ButtonTip", ViewDef.ViewEventType.ButtonClick, 
            soundId: SoundIdDef.UIClick)]
        [ComponentEvent("OverContent/ButtonTip", ViewDef.ViewEventType.ButtonClick, 
            soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonTipClick()
        {
            // Repeats the unlimited-time check from ResetUi, so taps on a tip for other goods do
            // nothing. The record found by Id supplies the Time value inserted into the dialog
            // text.
            var goodsId = _isBottom ? _actAward.PayAward : _actAward.Award;
            var goodConfig = GoodsUtils.GetGoodsConfig(goodsId);
            if (goodConfig == null || goodConfig.GoodType != (int)GoodsTypeDef.UnlimitedTime)
            {
                return;
            }
            var record = Singleton<GameApp>.Instance().GetConfigReader().GetRecord<Unlimited_Unlimited_Record>("Id", goodsId);
            if (record == null)
            {
                return;
            }
            
            var desc = LocalizationUtils.GetLocalizedText("ID_BUTTON_SHUOMING");
            var content = LocalizationUtils.GetLocalizedText("ID_7000016", record.Time); 
            var context = new DialogContext(desc, content, "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");
            // The dialog is awaited with this item's destroy token. The panel then hides its red
            // button, enables its close animation and closes on an outside tap.
            var panel = await View.CreateTopView<SimpleDialogPanel>(GetDestroyCancellationToken(), context);
            panel.SetRedButtonShow(false);
            panel.SetCloseAnimation(true);
            panel.SetOutOfTouchClosure(true);
        }

        [Event(EventIdDef.ActivityAwardFlyToBubble)]
        public void ShowEffect(vFrame.Core.Events.IEvent e)
        {//领取后，奖励飞到小气泡特效
            // The event context must be a boxed Vector3 target position; the cast throws for
            // anything else.
            var endPos = (Vector3)e.GetContext();
            var actObj = _activityModule.ActDic[_activityId];
            // Only slots that were claimable when last drawn fly their icon from this transform to
            // the target, so claimed, locked and unreached slots ignore the event.
            if (_type == ActivityAwardType.Waiting)
            {
                var context = new UIMaterialAddEventContext(Transform.position, endPos, 
                    GoodsUtils.GetGoodsResourcesPath(actObj.AwardList[_curIndex].Award), BubbleFromPart.Activity);
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIMaterialAdd, context);
            }
        }
    }
}
