/*
 * One row in the mail list, bound to a mail by the integer index passed as its open context. It
 * fills both the normal and selected variants with the sender's icon, name and send date, and
 * shows a dot while the mail is unread. ChangeSelected switches which variant is visible. A click
 * selects the row, asks the mail module to mark an unread mail as read, and then calls the
 * listener that the owning panel set.
 */
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Utils;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Mail;
using System;
using UnityEngine;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.UI.Mail
{
    public class MailItem : UIItem
    {
        private readonly MailModule _mailModule = GetModule<MailModule>();
        [GameObject("Normal")]
        public GameObject Normal;
        [GameObject("Selected")]
        public GameObject Selected;
        [GameObject("Normal/ImageDot")]
        public GameObject Dot;
        [Component("Normal/ImageHead/Mask/Icon")]
        public vFrame.UI.UIImage NormalHead;
        [Component("Selected/ImageHead/Mask/Icon")]
        public vFrame.UI.UIImage SelectedHead;
        [Component("Normal/TextName")]
        public vFrame.UI.UIText NormalName;
        [Component("Selected/TextName")]
        public vFrame.UI.UIText SelectedName;
        [Component("Normal/TextDate")]
        public vFrame.UI.UIText NormalDate;
        [Component("Selected/TextDate")]
        public vFrame.UI.UIText SelectedDate;

        /// <summary>
        /// Position of this row's mail in the mail module, used for every GetMail lookup.
        /// </summary>
        private int _itemIndex;
        private Func<MailItem, int, UniTask> _clickFunc;

        protected override async UniTask<bool> OnOpen(object context)
        {
            // Anything other than a boxed int fails the open, so the row is not shown; `is int`
            // already rejects null.
            if (context == null || !(context is int))
            {
                Debug.LogError("MailItem invalid context!");
                return false;
            }

            var index = (int) context;
            _itemIndex = index;
            // Runs before base.OnOpen and depends on _itemIndex being set just above; every row
            // starts deselected.
            ResetData();
            ChangeSelected(false);
            return await base.OnOpen(context);
        }

        private void ResetData()
        {
            var mail = _mailModule.GetMail(_itemIndex);
            // The sender icon name is appended to a fixed NPC icon folder and loaded
            // synchronously; both variants share the one sprite.
            var sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Npc/", mail.SenderIcon));
            var date = DateTimeUtils.TimeStampToDateTime(mail.SendTime);
            // Year/month/day without zero padding, so one-digit months and days stay one digit.
            var localDate = $"{date.Year}/{date.Month}/{date.Day}";
            NormalHead.sprite = sprite;
            SelectedHead.sprite = sprite;
            NormalName.text = mail.Sender;
            SelectedName.text = mail.Sender;
            NormalDate.text = localDate;
            SelectedDate.text = localDate;
            // The dot is visible only while the mail's ReadFlag is false.
            Dot.SetActive(!mail.ReadFlag);
        }

        public void SetOnClickListener(Func<MailItem, int, UniTask> clickFunc)
        {
            _clickFunc = clickFunc;
        }

        public void ChangeSelected(bool isSelected)
        {
            Normal.SetActive(!isSelected);
            Selected.SetActive(isSelected);
        }

        public int GetMailIndex()
        {
            return _itemIndex;
        }

        [ComponentEvent("Normal", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonClick()
        {
            await OnClick();
        }

        /// <summary>
        /// Also called by the panel to restore the selection after the list is rebuilt. The
        /// selected look appears at once, but the dot clears only when the read response is Ok. The
        /// listener still runs after a failed read.
        /// </summary>
        public async UniTask OnClick()
        {
            ChangeSelected(true);
            if (!_mailModule.GetMail(_itemIndex).ReadFlag)
            {
                var response = await _mailModule.ReadMail(_itemIndex);
                if (response.Ok)
                {
                    Dot.SetActive(false);
                }
            }

            if (_clickFunc == null)
            {
                return;
            }
            await _clickFunc(this, _itemIndex);
        }
    }
}
