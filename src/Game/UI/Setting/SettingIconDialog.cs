/*
 * Lets the player pick a profile icon from the NPC photo albums. Each album adds its last goods id
 * to _npcGoodsIdList, and the list of ButtonUserIcon entries is built from those ids. The
 * selection starts from the player's current head id, or the first unlocked id if the current one
 * is not in the list. Clicking changes _selectedId and _oldSelected. Closing saves _selectedId
 * through the player module and asks for a user info refresh if the save succeeded.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Player;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.UI.Setting
{
    [Asset("Assets/Bundles/UI/UIView/Setting/Prefabs/SettingIconDialog.prefab")]
    public class SettingIconDialog : Hotfix.Engine.UI.UIItem
    {
        private readonly PhotoAlbumModule _photoAlbumModule = View.GetModule<PhotoAlbumModule>();
        private readonly PlayerModule _playerModule = View.GetModule<PlayerModule>();
        /// <summary>
        /// One icon id per NPC album, in album order. The layout's item index points into this
        /// list.
        /// </summary>
        private readonly List<int> _npcGoodsIdList = new List<int>();

        [SubView("SafeArea/PanelBG/ScrollIcon/Viewport/Content")] public UILayoutGroup<ButtonUserIcon> GroupIcon;

        private int _selectedId;
        /// <summary>
        /// The icon entry that is shown as selected right now, so that it can be deselected when
        /// another one takes over.
        /// </summary>
        private ButtonUserIcon _oldSelected;
        private bool _isClickClose;

        protected override UniTask<bool> OnOpen(object context)
        {
            InitNpcGoodsId();
            GroupIcon.SetItemEnabledAction(OnItemEnable);
            // The item count is set only after the id list is filled. An empty album list gives an
            // empty grid.
            GroupIcon.ItemCount = _npcGoodsIdList.Count;
            GroupIcon.ForceRebuildItems(false);
            return base.OnOpen(context);
        }

        private void InitNpcGoodsId()
        {
            List<int> npcPhotoGoodsList = _photoAlbumModule.GetNpcPhotoAlbumIds();
            if (npcPhotoGoodsList.Count == 0)
            {
                UnityEngine.Debug.LogError("SelectedIconDialog InitNpcGoodsId get npcIds fail!");
                return;
            }

            foreach (int npcGoodsId in npcPhotoGoodsList)
            {
                List<int> goodsList = _photoAlbumModule.GetGoodsList(npcGoodsId);
                // Only the last goods id of each album is used as that NPC's icon id.
                _npcGoodsIdList.Add(goodsList[goodsList.Count - 1]);
            }
            _selectedId = _playerModule.GetUserHeadId();
            // Covers no head set (0 or less) and a head id that is no longer offered. In both
            // cases the first unlocked icon is chosen.
            if (_selectedId <= 0 || !_npcGoodsIdList.Contains(_selectedId))
            {
                _selectedId = FindUnlockHeadIcon();
            }
        }
        
        private int FindUnlockHeadIcon()
        {
            foreach (var id in _npcGoodsIdList)
            {
                if (_photoAlbumModule.IsCharacterUnlocked(id))
                {
                    return id;
                }
            }
            // Returns 0 when no icon is unlocked, and then no entry matches the selection.
            return 0;
        }

        public async UniTaskVoid OnItemEnable(ButtonUserIcon item, int index)
        {
            int npcGoodsId = _npcGoodsIdList[index];
            await item.Open(index);
            bool isSelected = _selectedId == _npcGoodsIdList[index];
            // The selected icon is never shown as locked, even if its character is not unlocked,
            // so the player's current head stays usable.
            item.SetLockedState(!isSelected && !_photoAlbumModule.IsCharacterUnlocked(npcGoodsId));
            item.SetClickListener(OnButtonUserIconClick);
            await item.RefreshIcon(_playerModule.GetNpcIconPath(npcGoodsId));
            // Recycled entries can be enabled again. Only the entry matching _selectedId takes
            // over _oldSelected, and the earlier holder is cleared so one icon shows as selected.
            if (_oldSelected != item && isSelected)
            {
                _oldSelected?.ChangeSelected(false);
                _oldSelected = item;
            }
            item.ChangeSelected(isSelected);
        }

        /// <summary>
        /// ButtonUserIcon has already marked the clicked item selected. Here only the previous one
        /// is cleared and the new id and item are recorded.
        /// </summary>
        private UniTask OnButtonUserIconClick(ButtonUserIcon item, int index)
        {
            if (_oldSelected != null)
            {
                _oldSelected.ChangeSelected(false);
            }
            _selectedId = _npcGoodsIdList[index];
            _oldSelected = item;
            return UniTask.CompletedTask;
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnCloseClick()
        {
            // Both close bindings share this guard. The GameObject check skips a click that
            // arrives after the view is gone.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            // The chosen id is saved even when it did not change. The refresh event goes out only
            // when the save reports success.
            bool isSuccess = await _playerModule.SetUserHead(_selectedId);
            if (isSuccess)
            {
                global::Game.GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.EventRefreshUserInfo);
            }
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
