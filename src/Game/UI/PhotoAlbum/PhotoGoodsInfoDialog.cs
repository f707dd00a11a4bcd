/*
 * Shows the goods set that one goods entity belongs to. OnOpen reads the goods id from the
 * entity's integer property 201 and asks PhotoAlbumModule for the full id list and the furthest
 * reached index. It then feeds a virtualized UILayoutGroup and sizes the panel to the item count.
 * Each item is opened with PhotoGoodsItemData built when it becomes visible, marking the entity's
 * own goods as selected and hiding later items behind a question mark.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using vFrame.Core.Singletons;

namespace Hotfix.Game.UI.PhotoAlbum;

[Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoGoodsInfoDialog.prefab")]
[UIView(Layer.Dialog)]
public class PhotoGoodsInfoDialog:UIPanel
{
    [SubView("SafeArea/GoodsInfo/GridScrollView/Viewport/Content")]
    public UILayoutGroup<PhotoGoodsInSceneItem> Content;
    [GameObject("SafeArea/GoodsInfo")]
    public GameObject GoodsInfo;
    
    private readonly PhotoAlbumModule _photoAlbumModule = GetModule<PhotoAlbumModule>();
    
    private GoodsEntity _entity;
    private int _goodsId;
    private List<int> _goodsList;
    private int _maxHasQuestionIndex;
    
    private const int PerRawCount = 8;
    private const float AddHeight = 137.74f;
    private const float BaseHeight = 160f;
    private const float AddWidth = 110.99f;
    
    protected override async UniTask<bool> OnOpen(object context)
    {
        await base.OnOpen(context);
        _entity = context as GoodsEntity;
        // Opening fails when the context is not a GoodsEntity or when the module finds no list for
        // its goods id.
        if (_entity == null)
        {
            return false;
        }

        _goodsId = _entity.GetIntProperty(201, 0);

        _goodsList = _photoAlbumModule.FindGoodsIdList(_goodsId);

        if (_goodsList == null)
        {
            return false;
        }
        _maxHasQuestionIndex = _photoAlbumModule.FindGoodsMaxIndex(_goodsId);
        InitLayoutGroup();
        SetScrollView();
        return true;
    }

    private void InitLayoutGroup()
    {
        Content.SetItemEnabledAction(ItemEnabled);
        Content.SetItemDisabledAction(ItemDisabled);
        Content.ItemCount = _goodsList.Count;
        // Item data is not built here but in ItemEnabled, as the layout group enables each index.
        Content.ForceRebuildItems(false);
    }

    private async UniTaskVoid ItemEnabled(PhotoGoodsInSceneItem item, int index)
    {
        // Items up to one past the furthest reached index are revealed. With a max index of 2,
        // indices 0 to 3 show and 4 onward get a question mark; a max index of -1 hides them all.
        bool isHasQuestion = index > _maxHasQuestionIndex + 1 || _maxHasQuestionIndex == -1;
        PhotoGoodsItemData data = new PhotoGoodsItemData()
        {
            GoodsId = _goodsList[index],
            Index = index,
            IsHasQuestion = isHasQuestion,
            IsLast = _goodsList.Count == index + 1,
            IsSelect = _goodsId == _goodsList[index],
            Type = _entity.GetIntProperty(208, 0),
        };
        await item.Open(data);
    }

    private void ItemDisabled(PhotoGoodsInSceneItem item, int index)
    {
        
    }

    [ComponentEvent("Button", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
    public void OnCloseClick()
    {
        Recycle();
    }

    public void SetScrollView()
    {
        // Eight items fit per row. 16 items give 2 rows and height 160 + 137.74 = 297.74, and 10
        // items round down to the same height. 8 or fewer stay on one row whose width is count *
        // 110.99, so 8 items reach the fixed 887.92.
        float verticalCount = _goodsList.Count / 8f;
        RectTransform rectTransform = GoodsInfo.GetComponent<RectTransform>();
        if (verticalCount > 1 && _goodsList.Count % 8 == 0)
        {
            rectTransform.sizeDelta = new Vector2(887.92f, BaseHeight + (verticalCount - 1) * AddHeight);
        }
        else if (verticalCount > 1 && _goodsList.Count % 8 > 0)
        {
            rectTransform.sizeDelta = new Vector2(887.92f, BaseHeight + Mathf.Floor(verticalCount) * AddHeight);
        }
        else
        {
            rectTransform.sizeDelta = new Vector2(_goodsList.Count * AddWidth, BaseHeight);
        }
    }
    
    public void SetScreenMiddlePosition()
    {
        // Converts the screen centre into this panel's local space through the scene camera and
        // places GoodsInfo there.
        Vector3 position = new Vector3(Screen.width / 2f, Screen.height / 2f);
        RectTransformUtility.ScreenPointToLocalPointInRectangle((this.Transform as RectTransform), position, Singleton<global::Game.GameApp>.Instance().SceneCamera, out var vector);
        GoodsInfo.transform.localPosition = vector;
    }
}
