/*
 * Right-hand side of the mail window: it shows either a tip (empty mailbox, or pick a mail) or the
 * chosen mail's title, body, expiry date and attachment slots. OnOpen loads one receive material
 * and gives it to every slot. ShowReward and PlayDropEffect then change that material's
 * saturation, so a single call greys every slot at once. ShowMail stores the mail that
 * PlayDropEffect later reads, so ShowMail must run first. Clicks on the close button are passed to
 * a callback that the owning panel registers.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Mail;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using UnityEngine.UI;
using UIImage = vFrame.UI.UIImage;
using UIText = vFrame.UI.UIText;

namespace Hotfix.Game.UI.Mail
{
    public class MailContentPanel : UIItem
    {
        [GameObject("Empty")]
        public GameObject Empty;
        [GameObject("Content")]
        public GameObject Content;
        [GameObject("Content/ScrollReward")]
        public GameObject Reward;
        [Component("Empty/ImageDialog/Content/TextTip")]
        public UIText TextTip;
        [Component("Content/TextTitle")]
        public UIText TextTitle;
        [Component("Content/ScrollContent/Viewport/Content/TextContent")]
        public UIText TextContent;
        [Component("Content/TextDate")]
        public UIText TextDate;
        /// <summary>
        /// Binds a fixed set of count = 8 attachment slots; ShowReward activates only as many as
        /// the current mail has.
        /// </summary>
        [SubView("Content/ScrollReward/Viewport/Content/ItemGoods${range}", index = 1,  count = 8)]
        public List<MailAttachItem> ItemGoods;

        private readonly MailModule _mailModule = GetModule<MailModule>();
        private Material _receiveMaterial;
        /// <summary>
        /// Cached shader property id, so SetFloat avoids a string lookup on each call.
        /// </summary>
        private static readonly int Saturation = Shader.PropertyToID("_Saturation");
        private Func<UniTaskVoid> _closeFunc;
        private Clientproto.Mail _mail;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Loaded once per open; because every slot shares this one instance, later saturation
            // changes show on all slots together.
            var m = await LoadAssetAsync<Material>(AssetPath.UIViewPath + "Mail/Materials/Receive.mat");
            _receiveMaterial = m;
            for (var index = 0; index < ItemGoods.Count; index++)
            {
                ItemGoods[index].SetMaterial(_receiveMaterial);
            }
            return true;
        }

        public void SetOnCloseClickListener(Func<UniTaskVoid> func)
        {
            _closeFunc = func;
        }

        public void ShowSelectedMail()
        {
            Empty.SetActive(true);
            Content.SetActive(false);
            TextTip.text = LocalizationUtils.GetLocalizedText("ID_MAIL_SELECTED_MAIL");
        }

        public void ShowEmptyMail()
        {
            Empty.SetActive(true);
            Content.SetActive(false);
            TextTip.text = LocalizationUtils.GetLocalizedText("ID_MAIL_EMPTY_MAIL");
        }

        public async UniTask ShowMail(int mailIndex)
        {
            // The switch from the tip view to the content view happens only when content is
            // hidden; later calls skip it.
            if (!Content.activeInHierarchy)
            {
                Empty.SetActive(false);
                Content.SetActive(true);
            }
            _mail = _mailModule.GetMail(mailIndex);
            TextTitle.text = _mail.Title;
            TextContent.text = _mail.Content;
            // ExpireTime is converted from a timestamp, and its year, month and day are passed as
            // format arguments to the localized expiry text.
            var date = DateTimeUtils.TimeStampToDateTime(_mail.ExpireTime);
            TextDate.text = LocalizationUtils.GetLocalizedText("ID_MAIL_EXPIRE_TIME", date.Year, date.Month, date.Day);            
            await ShowReward();
        }

        /// <summary>
        /// Acts only on an unclaimed mail that has attachments. It plays each slot's effect, marks
        /// each slot received and greys the shared material. It then subtracts this mail's gold and
        /// diamond from the running totals the caller passes by ref; for example, dropGold 500 with
        /// 200 gold attached leaves 300.
        /// </summary>
        public void PlayDropEffect(ref bool needFlyMaterial, ref int dropGold, ref int dropDiamond, Vector3 bubblePosition)
        {
            if (!_mail.RecvFlag && _mail.AttachList != null && _mail.AttachList.Count > 0)
            {
                var itemCount = _mail.AttachList.Count;
                for (var i = 0; i < itemCount; i++)
                {
                    var goods = ItemGoods[i];
                    goods.PlayEffect(ref needFlyMaterial, bubblePosition);
                    goods.ChangeState(true);
                }
                // The same 0.2 saturation that ShowReward uses for an already-received mail, so
                // both paths render claimed rewards alike.
                _receiveMaterial.SetFloat(Saturation, 0.2f);
                MailModule.GetMailGoldAndDiamond(_mail.AttachList, out var attachGold, out var attachDiamond);
                dropGold -= attachGold;
                dropDiamond -= attachDiamond;                
            }
        }

        [ComponentEvent("ButtonClose", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public void OnButtonCloseClick()
        {
            _closeFunc?.Invoke();
        }

        private async UniTask ShowReward()
        {
            var attachs = _mail.AttachList;
            // A null or empty attachment list hides the whole reward strip and leaves the slots
            // untouched.
            if (attachs == null || attachs.Count == 0)
            {
                Reward.SetActive(false);
                return;
            }
            
            Reward.SetActive(true);
            var isReceive = _mail.RecvFlag;
            // Saturation is full for a claimable mail and lowered for a received one.
            _receiveMaterial.SetFloat(Saturation, isReceive ? 0.2f : 1f);
            // Slots past the attachment count are deactivated; for example, 3 attachments fill
            // slots 0 to 2 and hide 3 to 7.
            for (var index = 0; index < ItemGoods.Count; index++)
            {
                var itemGoods = ItemGoods[index];
                var haveAttach = index < attachs.Count;
                itemGoods.SetActive(haveAttach);
                if (haveAttach)
                {
                    await itemGoods.SetAttach(attachs[index]);
                    itemGoods.ChangeState(isReceive);
                }
            }
        }
    }
}
