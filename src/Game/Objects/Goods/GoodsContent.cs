/*
 * Abstract base for the visible content of a goods item; subclasses supply the icon, colour, alpha
 * and animations. OnOpen takes the GoodsEntity context, names the object "Content" and gives the
 * entity id to the GoodsEventHandler. It then builds optional ground and decoration sub-views from
 * prefab names in string properties 213 and 214. Both sub-views take a material chosen from the
 * entity state. A refresh updates only the ground; the decoration changes material only through
 * SetMaterial.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Scenes;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base;
using Hotfix.Engine.Views;
using Hotfix.Game.Entities;
using UnityEngine;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Objects.Goods
{
    public abstract class GoodsContent:GameObjectView
    {
        private const string GameObjectName = "Content";
        /// <summary>
        /// Ground offsets are keyed by the int property 210, read as size; only 1 and 2 have
        /// entries, so any other size makes the indexer throw.
        /// </summary>
        private readonly Dictionary<int, Vector2> _groundOffset = new()
        {
            { 1, new Vector2(0, -0.55f) },
            { 2, new Vector2(0, -0.4f) }
        };

        protected GoodsEntity Entity;
        private GroundView _groundView;
        private DecorationView _decorationView;

        public abstract UniTask UpdateIcon(string path);
        public abstract void SetColor(Color color);
        public abstract void PlayAnimation(string stateName);
        public abstract void StopAnimation();

        public abstract void PlayIconAnim(Vector2Int targetLocation);

        public abstract void StopIconAnim(bool immediately);
        
        //设置alpha通道值
        public abstract void SetAlpha(float value);
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            Entity = (GoodsEntity)context;
            GameObject.name = GameObjectName;
            // The prefab must carry a GoodsEventHandler, which gets the entity id here.
            Transform.GetComponent<GoodsEventHandler>().EntityId = Entity.EntityId;
            await UpdateGround();
            await UpdateDecoration();
            return await base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            RecycleGround();
            RecycleDecoration();
            return base.OnClose();
        }

        protected override async UniTask<bool> OnRefresh(object? context = null)
        {
            await UpdateGround();
            return await base.OnRefresh(context);
        }

        /// <summary>
        /// Locked and Unactivated have their own materials; every other state uses Normal.
        /// </summary>
        private GoodsMaterialType GetGoodsMaterialType()
        {
            var type = GoodsMaterialType.Normal;
            switch (Entity.State)
            {
                case GoodsState.Locked:
                    type = GoodsMaterialType.Locked;
                    break;
                case GoodsState.Unactivated:
                    type = GoodsMaterialType.Unactivated;
                    break;
            }

            return type;
        }

        private async UniTask UpdateDecoration()
        {
            var decorationName = Entity.GetStringProperty(214);
            // With an empty name, no decoration is created and an existing one stays as it is.
            if (string.IsNullOrEmpty(decorationName))
            {
                return;
            }

            // The decoration is created only once; later calls only reapply the material.
            if (null == _decorationView)
            {
                var path = PathUtils.Combine("Assets/Bundles/Objects/Goods/Prefabs/", decorationName);
                var view = await CreateSubView<DecorationView>(Transform, path);
                _decorationView = view;
            }

            var materialType = GetGoodsMaterialType();
            _decorationView.SetMaterial(materialType);
        }

        private void RecycleDecoration()
        {
            if (null == _decorationView)
            {
                return;
            }

            _decorationView.Recycle();
            _decorationView = null;
        }

        private async UniTask UpdateGround()
        {
            var groundName = Entity.GetStringProperty(213);
            if (string.IsNullOrEmpty(groundName))
            {
                // Unlike the decoration, an empty ground name recycles any existing ground view.
                RecycleGround();
                return;
            }

            if (null == _groundView)
            {
                var path = PathUtils.Combine("Assets/Bundles/Objects/Goods/Prefabs/", groundName);
                var view = await CreateSubView<GroundView>(Transform, path);
                _groundView = view;
            }

            var materialType = GetGoodsMaterialType();
            var size = Entity.GetIntProperty(210);
            await _groundView.SetMaterial(materialType);
            _groundView.SetLocalPosition(_groundOffset[size]);
        }

        private void RecycleGround()
        {
            if (null == _groundView)
            {
                return;
            }

            _groundView.Recycle();
            _groundView = null;
        }

        public virtual void PlayCreateEffect()
        {
        }

        public virtual void StopCreateEffect()
        {
        }

        public virtual void SetMaterial(GoodsMaterialType type)
        {
            // Unity's bool conversion is false both for null and for a destroyed view.
            if (_decorationView)
            {
                _decorationView.SetMaterial(type);
            }
        }

        public Transform GetGoodsContentTransform()
        {
            return Transform;
        }
    }
}
