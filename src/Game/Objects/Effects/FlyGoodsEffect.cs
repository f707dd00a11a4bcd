/*
 * Flies a goods icon from the view's current local position to the origin of a tile. SetGoodsId
 * loads the icon sprite. Play grows the icon from 0.01 to 1.1 scale in 0.2 s while the view
 * follows a curved path for 0.5 s, hides the icon when the path ends, then waits 1 s more, so
 * awaiting Play takes about 1.5 s. OnClose kills the tweens on the view's transform.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Scenes.Tiles;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.Objects.Effects;

[Asset("Assets/Bundles/Objects/Goods/Prefabs/EffFlyGoods.prefab")]
public class FlyGoodsEffect : GameObjectView
{
    private const float AnimDuration = 0.5f; // 上升动画时长
    private const float EffectDuration = 1f; // 特效持续时长
    private const float ScaleAnimDuration = 0.2f;
    
    private static readonly Vector3 AnimStartScale = new(0.01f, 0.01f, 0.01f); // 上升动画开始缩放
    private static readonly Vector3 AnimEndScale = new(1.1f, 1.1f, 1.1f); // 上升动画结束缩放
    private static readonly Vector3 PathOffset = new(0, 1.6f, 0); // 上升动画的中转点偏移量
    
    [GameObject("ImageIcon")]
    public GameObject IconObject;
    [Component("ImageIcon")]
    public Transform Icon;
    [Component("ImageIcon")]
    public SpriteRenderer IconRenderer;
    [GameObject("EffectTail")]
    public GameObject EffectTail;

    protected override bool OnClose()
    {
        Transform.DOKill();
        return base.OnClose();
    }

    public void SetGoodsId(int goodsId)
    {
        string path = GoodsUtils.GetGoodsResourcesPath(goodsId);
        Sprite sprite = LoadAsset<Sprite>(path);
        IconRenderer.sprite = sprite;
    }
    
    public async UniTask Play(Vector2Int target)
    {
        IconObject.SetActive(true);
        Icon.localScale = AnimStartScale;
        Vector3 startPos = Transform.localPosition;
        Vector3 endPos = TilesUtils.GetTileOrigin(target);
        // Raising the midpoint by PathOffset makes the arc: a start of (0,0,0) and an end of
        // (4,2,0) give (2,2.6,0).
        Vector3 centerPos = (startPos + endPos) / 2 + PathOffset;
        Icon.DOScale(AnimEndScale, ScaleAnimDuration);
        // Catmull-Rom path through the three points at resolution 10; it is not awaited, so timing
        // relies on the matching Delay below.
        Transform.DOLocalPath(new[] { startPos, centerPos, endPos }, AnimDuration, PathType.CatmullRom, PathMode.Full3D, 10);

        var token = GetDestroyCancellationToken();
        // Both delays use the destroy token, so destroying the view cancels Play with an
        // OperationCanceledException.
        await UniTask.Delay(TimeSpan.FromSeconds(AnimDuration), cancellationToken: token);
        IconObject.SetActive(false);
        await UniTask.Delay(TimeSpan.FromSeconds(EffectDuration), cancellationToken: token);
    }
}
