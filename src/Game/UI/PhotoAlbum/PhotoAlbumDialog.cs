/*
 * Runs the photo album dialog. On open it builds one tab button per entry of the module's open-tab
 * dictionary, selects the first tab and fills the scroll area for it. UpdateTabPage recycles the
 * previous page and creates a PhotoGoodsList per id of the tab, or one CharacterCollectionList
 * when the tab holds characters; RefreshPage then scrolls to a list that has a reward. Clicking
 * the selected tab again steps RefreshPage to the next rewarded list, while clicking another tab
 * rebuilds the page. Closing plays an exit animation before recycling everything.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Core.Base.Event;
using Google.Protobuf.Collections;
using Hotfix.Common.Utils;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using vFrame.UI;

namespace Hotfix.Game.UI.PhotoAlbum;

[Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoAlbumDialog.prefab")]
[UIView(Layer.Dialog)]
public class PhotoAlbumDialog: UIPanel
{
    [Component("SafeArea/ImageTitle/Text")] public UIText TextTitle;
    [GameObject("SafeArea/PanelContainer")] public GameObject PanelContainer;
    [GameObject("SafeArea/PanelContainer/Viewport")] public GameObject Viewport;
    [GameObject("SafeArea/PanelContainer/Viewport/Content")] public GameObject Content;
    [Component("SafeArea/PanelContainer/Viewport/Content")] public RectTransform ContentRect;
    [Component("SafeArea/CharacterContainer")] public RectTransform CharacterContainer;
    [Component("SafeArea/PanelContainer")] public UIScrollRect PanelScrollRect;
    [Component("SafeArea/GoodsTypes")] public UIButtonGroup GoodsTypes;
    
    private readonly SceneModule _sceneModule = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<SceneModule>();

    private readonly PhotoAlbumModule _photoAlbumModule =
        Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<PhotoAlbumModule>();

    public enum SceneType
    {
        Main,
        Mystery,
    }

    [Component("/")]
    public RectTransform Self;

    private readonly List<PhotoGoodsList> _lists = new List<PhotoGoodsList>();
    private readonly List<CharacterCollectionList> _character = new List<CharacterCollectionList>();
    private readonly List<PhotoTabButtonItem> _tabs = new List<PhotoTabButtonItem>();
    private int _selected = 0;
    /// <summary>
    /// Position in the current tab's rewarded ids. It starts at -1 because RefreshPage increments
    /// before use, so the first call lands on 0.
    /// </summary>
    private int _clickTabCount = -1;
    private const float ButtonTabWidth = 111f;
    private const float ButtonTabSpace = 20f;
    private int _currentScene;
    private const int PerMaxCount = 12;
    /// <summary>
    /// Set after UpdateTabPage builds a character list, so the RefreshPage that follows skips
    /// refreshing that fresh list once.
    /// </summary>
    private bool _isChangeCharacterPage = false;
    private bool _isClose;
    /// <summary>
    /// Each UpdateTabPage run bumps this value. A run that sees a newer value after an await drops
    /// its work.
    /// </summary>
    private int _tabPageVersion;


    protected override async UniTask<bool> OnOpen(object context)
    {
        await base.OnOpen(context);
        return await UpdateView();
    }

    private async UniTask<bool> UpdateView()
    {
        _currentScene = _sceneModule.CurrentSceneId;
        if (!await CreateTabs())
        {
            return false;
        }

        GoodsTypes.SelectedIndex = 0;
        _selected = GoodsTypes.SelectedIndex;
        UpdateTabs();
        UpdateTabPage();
        // Drag events on the scroll rect update the mask softness through the PointerEventData
        // overload of SetRectMask.
        PanelScrollRect.GetComponent<DragEventDispatcher>().onDragEvent.AddListener(SetRectMask);
        return true;
    }

    private void RefreshPage()
    {
        _clickTabCount++;
        PanelScrollRect.DOKill();
        ContentRect.DOKill();
        int tabType = _tabs[_selected].GetTabType();
        // Adds one to the tab type to form the dictionary key, the same offset UpdateTabPage uses.
        List<int> pathTypeList = _photoAlbumModule.GetOpenTabInfo()[tabType + 1];
        bool isChoracterPage = false;
        List<int> rewardIdList = _photoAlbumModule.GetHasRewardId(pathTypeList);
        // With no rewarded ids the method stops before scrolling, but the counter has already
        // moved on.
        if (rewardIdList.Count <=0)
        {
            return;
        }

        // Wraps the counter so repeated clicks cycle through the rewarded ids. With 3 ids the
        // sequence runs 0, 1, 2, 0.
        _clickTabCount = _clickTabCount >= rewardIdList.Count ? 0 : _clickTabCount;
        // Stops at the first id whose goods include a character, which marks this tab as a
        // character page.
        foreach (int indexRewardId in pathTypeList)
        {
            _photoAlbumModule.GetHandBookInfo(indexRewardId);
            List<int> goodsId = _photoAlbumModule.GetGoodsId(indexRewardId);
            if (_photoAlbumModule.CheckHasCharacter(goodsId))
            {
                isChoracterPage = true;
                break;
            }
        }
    
        if (isChoracterPage)
        {
            // Right after UpdateTabPage builds the character list the flag is true and the refresh
            // is skipped. On later calls, such as reclicking the tab, the last character list is
            // refreshed and redrawn.
            if (!_isChangeCharacterPage)
            {
                _character?[_character.Count-1].RefreshPage();
                _character?[_character.Count-1].UpdateView();
            }
            _isChangeCharacterPage = false;
            return;
        }

        // Finds where the chosen reward id sits among the tab's ids and uses that position as the
        // index into _lists, whose lists were created in the same order.
        int goodsIndex = _photoAlbumModule.GetGoodsIndexInPath(rewardIdList[_clickTabCount], pathTypeList);
        if (_lists[goodsIndex] != null)
        {
            // When the target is the last list and there are at most 12 lists, the content scrolls
            // to the bottom (normalized 0) instead of anchoring that list.
            if (goodsIndex == _lists.Count - 1 && _lists.Count <= PerMaxCount)
            {
                float vertical = 0;
                PanelScrollRect.DOVerticalNormalizedPos(vertical, 0.5f).onComplete = SetRectMask;
                return;
            }
            // Otherwise moves the content up by the list's absolute y. Both tweens last 0.5 s and
            // update the mask when done.
            Vector2 anchoredPosition = new Vector2(0, Mathf.Abs(_lists[goodsIndex].Self.GetComponent<RectTransform>().anchoredPosition.y));
            ContentRect.DOAnchorPos(anchoredPosition, 0.5f).onComplete = SetRectMask;
        }
    }

    private void SetRectMask(PointerEventData data)
    {
        // Near the top (normalized position of at least 0.95) the mask edge is hard; anywhere else
        // it fades over 100 units vertically.
        Viewport.GetComponent<RectMask2D>().softness= PanelScrollRect.verticalNormalizedPosition >= 0.95f? Vector2Int.zero : new Vector2Int(0, 100);
    }
    
    /// <summary>
    /// Parameterless overload used as the tween onComplete callback, with the same rule as the drag
    /// overload.
    /// </summary>
    private void SetRectMask()
    {
        Viewport.GetComponent<RectMask2D>().softness= PanelScrollRect.verticalNormalizedPosition >= 0.95f? Vector2Int.zero : new Vector2Int(0, 100);
    }

    private async void UpdateTabPage()
    {
        // Takes a version for this run, and every later call invalidates it.
        int version = ++_tabPageVersion;
        // Clears the mask softness, recycles the old page and jumps the scroll to the top before
        // building the new tab's content.
        Viewport.GetComponent<RectMask2D>().softness = Vector2Int.zero;
        foreach (var go in _lists)
        {
            go.Recycle();
        }
        _lists.Clear();

        foreach (var fi in _character)
        {
            fi.Recycle();
        }
        _character.Clear();
        
        PanelScrollRect.DOKill();
        ContentRect.DOKill();
        PanelScrollRect.verticalNormalizedPosition = 1f;
        int type = _tabs[_selected].GetTabType();
        List<int> items = _photoAlbumModule.GetOpenTabInfo()[type + 1];
        bool isCharacterPage = false;
        // Scene ids are one above SceneType values. Scene 1 maps to Main and title 0, scene 2 maps
        // to Mystery and title 1, and any other id gets the generic title.
        if (_currentScene - 1 == (int)SceneType.Main)
        {
            TextTitle.SetLocalizeId("ID_HANDBOOK_TITLE_0");
        }
        else if (_currentScene - 1 == (int)SceneType.Mystery)
        {
            TextTitle.SetLocalizeId("ID_HANDBOOK_TITLE_1");
        }
        else
        {
            TextTitle.SetLocalizeId("ID_800004");
        }
        
        // Goods lists are created in tab order up to the first id whose goods contain a character.
        // From there the tab is shown as a character page, and lists built before that id stay.
        foreach (var t in items)
        {
            var conf = _photoAlbumModule.GetHandBookInfo(t);
            var goodsId = _photoAlbumModule.GetGoodsId(t);
            if (_photoAlbumModule.CheckHasCharacter(goodsId))
            {
                isCharacterPage = true;
                break;
            }
            PhotoContext context = new PhotoContext()
            {
                RootTransform = Self,
                DataConfig = conf,
                DataList = null,
                Type = type
            };
            // A newer tab switch can start during this await. A stale run recycles the view it
            // just received and returns without touching _lists.
            var view = await CreateSubView<PhotoGoodsList>(Content.transform, context); 
            if (version != _tabPageVersion)
            {
                view.Recycle();
                return;
            }
            view.SetLayoutGroup(PanelContainer.GetComponent<UIScrollRect>(), Viewport.GetComponent<RectTransform>());
            view.UpdateView();
            _lists.Add(view);
        }

        if (isCharacterPage)
        {
            // The character list receives all of the tab's ids instead of one config.
            PhotoContext context2 = new PhotoContext()
            {
                RootTransform = Self,
                DataList = items, 
                DataConfig = null,
            };
            var view = await CreateSubView<CharacterCollectionList>(CharacterContainer.transform, context2);
            if (version != _tabPageVersion)
            {
                view.Recycle();
                return;
            }
            view.RefreshPage();
            view.UpdateView();
            _character.Add(view);
            _isChangeCharacterPage = true;
        }
        // Waits one frame, cancelled if the dialog is destroyed, then rechecks the version before
        // RefreshPage scrolls.
        await UniTask.DelayFrame(1, cancellationToken: GetDestroyCancellationToken());
        if (version != _tabPageVersion)
        {
            return;
        }

        RefreshPage();
    }

    [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
    public async UniTaskVoid OnCloseClick()
    {
        // Repeated close clicks during the 500 ms exit animation do nothing.
        if (_isClose)
        {
            return;
        }

        _isClose = true;
        AnimationUtils.ResetThenPlayByName(GameObject.transform, "TongYongXiaoShi", true);
        await UniTask.Delay(500, cancellationToken: GetDestroyCancellationToken());
        // Recycles child lists and tabs, stops the tweens, then recycles the dialog itself.
        foreach (var go in _lists)
        {
            go.Recycle();
        }
        foreach (var fi in _character)
        {
            fi.Recycle();
        }
        foreach (var tab in _tabs)
        {
            tab.Recycle();
        }
        PanelScrollRect.DOKill();
        ContentRect.DOKill();
        Recycle();
    }
    
    [ComponentEvent("Button", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
    public void OnCloseSelf()
    {
        // Sends the second close button through the same animated close.
        OnCloseClick().Forget();
    }

    private async UniTask<bool> CreateTabs()
    {
        Dictionary<int, List<int>> tabInfo = _photoAlbumModule.GetOpenTabInfo();
        // A null dictionary makes OnOpen report failure before any tab exists.
        if (tabInfo == null)
        {
            return false;
        }
        var index = 0;
        // Creates one button per dictionary entry in enumeration order. index is the button's slot
        // in GoodsTypes and in _tabs.
        foreach (var tab in tabInfo)
        {
            var item = await CreateSubView<PhotoTabButtonItem>(GoodsTypes.transform, null);
            item.SetIcon(tab.Key - 1, index);
            item.SetHandler(OnTabClick);
            GoodsTypes.AddButtonToGroup(item.Tab.transform, index);
            _tabs.Add(item);
            index++;
        }
        return true;
    }

    public void OnTabClick(int index)
    {
        // Reclicking the open tab steps RefreshPage to the next rewarded list. Another tab resets
        // the counter and rebuilds the page.
        if (index == _selected)
        {
            RefreshPage();
            return;
        }
        _clickTabCount = -1;
        _selected = index;
        GoodsTypes.SelectedIndex = _selected;
        UpdateTabPage();
    }

    private void UpdateTabs()
    {
        var tabInfo = _photoAlbumModule.GetOpenTabInfo();
        var height =GoodsTypes.GetComponent<RectTransform>().sizeDelta.y;
        // The width fits every tab with a gap before, between and after them. For example, 3 tabs
        // give 4 * 20 + 3 * 111 = 413.
        float width = (tabInfo.Count + 1) * ButtonTabSpace + tabInfo.Count * ButtonTabWidth;
        GoodsTypes.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }
    
    
}
