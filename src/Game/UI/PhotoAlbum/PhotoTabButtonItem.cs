/*
 * A tab button in the photo album window that shows a type-specific icon pair and a badge, and
 * reports its index when clicked. SetIcon records the type and index, picks the selected and
 * unselected sprites for that type, and binds the badge. SetHandler supplies the callback that
 * OnBtnClick invokes. A HandBookTabButtonLock event blocks clicks for 1.5 seconds in every tab
 * that receives it.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.Badge;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.PhotoAlbum
{
    [Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/TabButtonItem.prefab")]
    public class PhotoTabButtonItem : UIItem
    {
        private Action<int> _click = null!;
        private int _type;
        private int _index;
        /// <summary>
        /// While this is true, clicks are ignored. SetIcon clears it, and so does the lock handler
        /// after its delay.
        /// </summary>
        private bool _isLocked;

        [Component("ImageSelectedBG")] public UIImage ImageSelectedBg = null!;
        [Component("ImageUnSelectedBG")] public UIImage ImageUnSelectedBg = null!;
        [Component("ImageSelectedBG/ImageSelected")] public UIImage ImageSelected = null!;
        [Component("ImageUnSelectedBG/ImageUnSelected")] public UIImage ImageUnSelected = null!;
        [GameObject("/")] public GameObject Tab = null!;
        [SubView("Badge")] public BadgeViewV1 Badge = null!;

        /// <summary>
        /// The index is what the click callback receives, while the type only selects the icons and
        /// the badge.
        /// </summary>
        public void SetIcon(int type, int index)
        {
            _type = type;
            _index = index;
            _isLocked = false;
            // Types 0 to 11 each map to a sprite pair, with 10 and 11 reusing the pairs of 1 and
            // 4. Any other type keeps the previous sprites.
            switch (type)
            {
                case 0:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon1.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon1.png");
                    break;
                case 1:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon2.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon2.png");
                    break;
                case 2:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon3.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon3.png");
                    break;
                case 3:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon4.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon4.png");
                    break;
                case 4:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon5.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon5.png");
                    break;
                case 5:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon6.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon6.png");
                    break;
                case 6:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon7.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon7.png");
                    break;
                case 7:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon1.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon1.2.png");
                    break;
                case 8:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon2.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon2.2.png");
                    break;
                case 9:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon3.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CopyIcon3.2.png");
                    break;
                case 10:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon2.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon2.png");
                    break;
                case 11:
                    ChangeIcon("Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon5.1.png", "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon5.png");
                    break;
            }

            SetBadgeContext();
        }

        /// <summary>
        /// path1 goes to the selected image and path2 to the unselected one, and both are loaded
        /// synchronously.
        /// </summary>
        private void ChangeIcon(string path1, string path2)
        {
            var sprite = this.LoadAsset<Sprite>(path1);
            ImageSelected.sprite = sprite;
            var spriteUnselected = this.LoadAsset<Sprite>(path2);
            ImageUnSelected.sprite = spriteUnselected;
        }

        private void SetBadgeContext()
        {
            // Badge ids are one-based, so type 0 becomes tab 1 of PhotoAlbumWindowTab.
            var badgeId = BadgeUtils.CombineBadgeId("PhotoAlbumWindowTab", _type + 1);
            Badge.SetContext(badgeId);
        }

        [ComponentEvent("Button", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnBtnClick()
        {
            if (!_isLocked)
            {
                // _click stays null until SetHandler runs, and the null-conditional call makes a
                // click before that do nothing.
                _click?.Invoke(_index);
            }
        }

        public void SetHandler(Action<int> click)
        {
            _click = click;
        }

        public int GetTabType()
        {
            // Returns the type set by SetIcon, or 0 before any call.
            return _type;
        }

        /// <summary>
        /// Only locks the tab; the event's context is not read.
        /// </summary>
        [Event(EventIdDef.HandBookTabButtonLock)]
        public async UniTaskVoid OnButtonClick(IEvent e)
        {
            _isLocked = true;
            // Each handler clears the flag on its own, so two lock events 1 s apart unlock 1.5 s
            // after the first one.
            await UniTask.Delay(1500);
            _isLocked = false;
        }
    }
}
