/*
 * Adds a mature-state effect to a resource-tree goods view. The first refresh creates one effect
 * sub-view under this Transform, sets its prefab path and local offset, and waits for it to show
 * before running the base refresh. Closing recycles the effect.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Game.UI.Effects;
using UnityEngine;

namespace Hotfix.Game.Objects.Goods
{
    public class ActivityResourceTreeGoods : ResourceTreeGoods
    {
        private const string MaturePath = "Assets/Bundles/Effects/Prefabs/EFF_ZhiwuChengShou.prefab";
        private GoodsEffectHandPoint _matureEffect;
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            if (_matureEffect == null)
            {
                var view = await CreateSubView<GoodsEffectHandPoint>(Transform);
                _matureEffect = view;
                _matureEffect.SetEffectPath(MaturePath);
                _matureEffect.SetLocalPosition(new Vector3(1.385f, 0, 0));
                await _matureEffect.ShowEffect();
            }
            return await base.OnRefresh(context);
        }
        
        protected override bool OnClose()
        {
            _matureEffect?.Recycle();
            // Clearing the field makes the next refresh build and show a new effect instead of
            // reusing the recycled one.
            _matureEffect = null;
            return base.OnClose();
        }

        protected override int GetBindingDepth() => 3;
    }
}
