/*
 * Shows one character slot in the photo album. OnOpen stores the PhotoGoodsItemData passed as
 * context, and UpdateView draws the slot from that data plus the state and icon path that
 * PhotoAlbumModule reports for its goods id. A click on the frame image broadcasts CharacterClick
 * with the slot index through the game event dispatcher. A HandBookTabButtonLock event blocks
 * those clicks for 1.5 seconds.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.PhotoAlbum;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using Event = Hotfix.Engine.Base.Components.EventAttribute;

namespace Hotfix.Game.UI.PhotoAlbum;

[Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/CharacterItem.prefab")]
public class CharacterItem: UIItem
{
    private PhotoGoodsItemData _data;
    private const float BigScale = 1.2f;
    private const float SmallScale = 1f;
    private readonly PhotoAlbumModule _photoAlbumModule = View.GetModule<PhotoAlbumModule>();
    /// <summary>
    /// Only OnButtonClick changes this flag, and OnBtnClick ignores taps while it is true.
    /// </summary>
    private bool _isLocked = false;
    private const string UnLockMaterial = "Assets/Bundles/UI/UIView/PhotoAlbum/Materials/UnlockMaterial.mat";
    private const string NormalMaterial= "Assets/Bundles/UI/UIView/PhotoAlbum/Materials/Normal.mat";
    
    [Component("Image")]
    public UIImage Image;
    [GameObject("ImageQuestion")]
    public GameObject ImageQuestion;
    [GameObject("/")]
    public GameObject Self;
    [Component("ImageMask/ImageCharacter")]
    public UIImage ImageCharacter;

    [GameObject("ImageRedPoint")]
    public GameObject ImageRedPoint;
    protected override async UniTask<bool> OnOpen(object context)
    {
        await base.OnOpen(context);
        // The direct cast throws if the context is some other type.
        _data = (PhotoGoodsItemData)context;
        UpdateView();
        return true;
    }


    private void UpdateView()
    {
        int state = _photoAlbumModule.GetState(_data.GoodsId);
        // A selected slot is drawn at 1.2 times its size and any other slot at 1, with z kept at
        // 1.
        float scale = _data.IsSelect ? BigScale : SmallScale;
        Self.transform.localScale = new Vector3(scale, scale, 1f);
        ImageQuestion.SetActive(_data.IsHasQuestion);
        ImageCharacter.gameObject.SetActive(!_data.IsHasQuestion);
        string icon = _photoAlbumModule.GetNpcIconPath(_data.GoodsId);
        Sprite sprite = LoadAsset<Sprite>(icon);
        ImageCharacter.sprite = sprite;
        // A module state of 0 picks the normal material and any other state picks the unlock
        // material. The same material goes on both the portrait and the frame image.
        string materialPath = state == 0 ? NormalMaterial : UnLockMaterial;
        Material material = LoadAsset<Material>(materialPath);
        ImageCharacter.material = material;
        Image.material = material;

        // The red dot shows only when the module reports the goods list as available and this slot
        // is not the selected one.
        bool isRedPoint = _photoAlbumModule.JudgeGoodsListAvailable(_data.GoodsId) && !_data.IsSelect;
        
        ImageRedPoint.SetActive(isRedPoint);
    }

    [ComponentEvent("Image", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
    public void OnBtnClick()
    {
        if (_isLocked)
        {
            return;
        }

        Singleton<global::Game.GameApp>.Instance().GetEventDispatcher()
            .DispatchEvent(EventIdDef.CharacterClick, _data.Index);
    }

    [Event(EventIdDef.HandBookTabButtonLock)]
    public async UniTaskVoid OnButtonClick(IEvent e)
    {
        _isLocked = true;
        await UniTask.Delay(TimeSpan.FromMilliseconds(1500));
        _isLocked = false;
    }
    
}
