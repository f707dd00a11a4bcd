/*
 * Wraps the shovel effect prefab. A glow is played through a GoodsBaseView borrowed from the
 * shared pool and parented under this transform, and the view is returned on stop. Idle and work
 * clips are played on the Animation component bound from the "Shovel" child.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common;
using UnityEngine;

namespace Hotfix.Game.Objects.Goods;

[Asset("Assets/Bundles/Objects/Goods/Prefabs/EffShovel.prefab")]
public class ShovelView : GameObjectView
{
    private GoodsBaseView _baseView;

    [Component("Shovel")] public Animation Animation;

    public async UniTask PlayGlowAnim(string glowName)
    {
        if (GameObject == null)
            return;

        // Repeated plays reuse the view already held instead of taking another one from the pool.
        if (null == _baseView)
            _baseView = await Common.ViewPool<GoodsBaseView>.Shared.Dequeue();

        _baseView.SetScale(new Vector3(1, 1));
        _baseView.PlaceToParent(Transform);
        _baseView.PlayGlowAnim(glowName);
    }

    public void StopGlowAnim()
    {
        // Does nothing when no glow is held, so calling it twice returns the view to the pool only
        // once.
        if (GameObject == null || null == _baseView) return;

        _baseView.StopGlowAnim();

        Common.ViewPool<GoodsBaseView>.Shared.Enqueue(_baseView);
        _baseView = null;
    }
    
    private void PlayAnim(string name)
    {
        Animation.Play(name);
    }

    public void PlayIdleAnim()
    {
        PlayAnim("ChanZiHuangDong1");
    }

    public void PlayWorkAnim()
    {
        PlayAnim("ChanZiHuangDong2");
    }

    public void StopAnim()
    {
        Animation.Stop();
    }
}
