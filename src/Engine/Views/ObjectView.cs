/*
 * A view backed by one GameObject, either instantiated from a prefab path or adopted from a
 * caller-supplied object. Load picks the source from its arguments, falling back to the class's
 * AssetAttribute, and records ownership so Unload destroys only instantiated objects. Show and
 * Hide run the OnShow and OnHide hooks before toggling activity. Lookups, positioning and timers
 * do nothing once no object is held. Equality treats a view without a GameObject as equal to null.
 */
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Extensions.Attribute;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Views.Attributes;
using JetBrains.Annotations;
using vFrame.Core.Loggers;
using UnityEngine;
using Logger = vFrame.Core.Loggers.Logger;
using Object = UnityEngine.Object;

namespace Hotfix.Engine.Views
{
    public class ObjectView : View, IObjectView, IBaseObject
    {
        /// <summary>
        /// Filled on the first GetAssetAttribute call and reset by Clear.
        /// </summary>
        private AssetAttribute _assetAttribute;
        /// <summary>
        /// True when the GameObject was passed in rather than instantiated; Unload then leaves it
        /// alive.
        /// </summary>
        private bool _externalGameObject;
        [CanBeNull]
        protected GameObject GameObject;
        [CanBeNull]
        protected Transform Transform;
        /// <summary>
        /// Starts true, so DoShow before any hide succeeds without calling SetActive.
        /// </summary>
        protected bool Visible = true;

        [CanBeNull]
        public AssetAttribute GetAssetAttribute()
        {
            // A null result is not cached, so a class without the attribute repeats the lookup on
            // every call.
            if (_assetAttribute != null)
            {
                return _assetAttribute;
            }

            _assetAttribute = GetType().GetCustomAttributeEx<AssetAttribute>(true);
            return _assetAttribute;
        }

        public override Transform TransformFind(string path, bool absolute = false)
        {
            // Absolute paths go to the base lookup. Relative ones resolve under this view's root,
            // and "/" returns the root itself.
            if (absolute)
            {
                return base.TransformFind(path, true);
            }
            
            if (Transform == null)
            {
                return null;
            }
            
            if (string.Equals(path, "/"))
            {
                return Transform;
            }
            return Transform.Find(path);
        }

        public virtual bool IsVisible()
        {
            // Both conditions must hold, so a view that was never loaded or has been cleared reads
            // as hidden even when the flag is true.
            return GameObject != null && Visible;
        }

        public virtual void SetVisible(bool visible)
        {
            if (visible)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        protected override global::System.Threading.CancellationToken GetDestroyCancellationToken()
        {
            // The token is tied to the GameObject's lifetime, so awaits using it are cancelled
            // when the object is destroyed.
            return GameObject.GetCancellationTokenOnDestroy();
        }

        public void SetActive(bool active)
        {
            if (GameObject == null)
            {
                return;
            }

            GameObject.SetActive(active);
        }

        public void SetPosition(Vector3 position)
        {
            if (Transform == null)
            {
                return;
            }

            Transform.position = position;
        }

        public void SetLocalPosition(Vector3 position)
        {
            if (Transform == null)
            {
                return;
            }

            Transform.localPosition = position;
        }

        public void SetScale(Vector3 scale)
        {
            if (Transform == null)
            {
                return;
            }

            Transform.localScale = scale;
        }

        protected override async UniTask<bool> Load(Transform parent, global::System.Threading.CancellationToken token, params object[] args)
        {
            // Accepted argument forms: a string prefab path, optionally followed by true for a
            // synchronous load; or a GameObject, which is adopted as is. Nothing, or anything
            // else, falls back to the AssetAttribute.
            if (args.Length <= 0)
            {
                return await Load(parent, token);
            }
            switch (args[0])
            {
                case string path:
                {
                    // ("UI/Panel", true) loads synchronously, while ("UI/Panel") or ("UI/Panel",
                    // "x") load asynchronously.
                    var loadSync = args.Length >= 2 && args[1] is bool sync && sync;
                    return await Load(parent, token, path, loadSync);
                }
                case GameObject go:
                    return Load(go);
                default:
                    return await Load(parent, token);
            }
        }

        private async UniTask<bool> Load(Transform parent, global::System.Threading.CancellationToken token)
        {
            var attribute = GetAssetAttribute();
            if (attribute == null)
            {
                Logger.Error(LogTagDef.View, "View {0} find AssetAttribute failed", GetType().FullName);
                return false;
            }

            // Both the prefab path and the sync flag come from the attribute, and an empty path
            // fails before any asset work.
            var path = attribute.GetPrefab();
            if (string.IsNullOrEmpty(path))
            {
                Logger.Error(LogTagDef.View, "View {0} prefab path is empty", GetType().FullName);
                return false;
            }

            return await Load(parent, token, path, attribute.GetLoadSync());
        }

        private async UniTask<bool> Load(Transform parent, global::System.Threading.CancellationToken token, string path, bool loadSync)
        {
            Object assets;
            if (loadSync)
            {
                assets = AssetsPool.LoadAsset<Object>(path);
            }
            else
            {
                assets = await AssetsPool.LoadAssetAsync<Object>(path, token);
            }

            // The object is instantiated under the given parent. The as-cast yields null when the
            // loaded asset is not a GameObject, and that case is reported as a failed load.
            var obj = Object.Instantiate(assets, parent) as GameObject;
            if (obj == null)
            {
                Logger.Error(LogTagDef.View, "Load prefab {0} failed", path);
                return false;
            }

            // Fields are assigned only on success, so a failed load leaves earlier values
            // untouched.
            this.GameObject = obj;
            this.Transform = obj.transform;
            this._externalGameObject = false;

            return true;
        }
        
        private bool Load(GameObject go)
        {
            // An adopted object is marked external so Unload will not destroy an object the caller
            // owns.
            GameObject = go;
            Transform = go.transform;
            _externalGameObject = true;
            return true;
        }

        protected override void Unload()
        {
            // The references stay set here and are dropped only by Clear. If Clear ran first, this
            // check would see null and leave an owned object alive.
            if (GameObject != null && !_externalGameObject)
            {
                Object.Destroy(GameObject);
            }
        }

        protected virtual bool DoShow()
        {
            if (GameObject == null)
            {
                return false;
            }

            // When the view is already visible, this reports success without touching SetActive.
            if (Visible)
            {
                return true;
            }

            GameObject.SetActive(true);
            Visible = true;
            return true;
        }

        protected virtual bool Show()
        {
            if (GameObject == null || Transform == null)
            {
                return false;
            }

            // OnShow can veto the show, and then nothing changes. The hook runs even when the view
            // is already visible, because DoShow checks Visible only afterwards.
            if (!OnShow())
            {
                Logger.Debug(LogTagDef.UI, "View {0} OnShow return false", GetType());
                return false;
            }

            return DoShow();
        }

        protected virtual bool DoHide()
        {
            if (GameObject == null)
            {
                return false;
            }

            if (!Visible)
            {
                return true;
            }

            GameObject.SetActive(false);
            Visible = false;
            return true;
        }

        protected virtual bool Hide()
        {
            if (GameObject == null || Transform == null)
            {
                return false;
            }

            // A false result from OnHide leaves the object active and the Visible flag unchanged.
            if (!OnHide())
            {
                Logger.Debug(LogTagDef.UI, "View {0} OnHide return false", GetType());
                return false;
            }

            return DoHide();
        }

        protected override void Clear()
        {
            // Drops references without destroying anything, so destruction has to happen in Unload
            // before this runs.
            GameObject = null;
            Transform = null;
            _assetAttribute = null;
            
            base.Clear();
        }

        [CanBeNull]
        protected Timer AttachTimer(float duration, [CanBeNull]global::System.Action onComplete, [CanBeNull]global::System.Action<float> onUpdate = null, bool isLooped = false, bool useRealTime = false)
        {
            // Returns null when no object is held; otherwise it returns whatever the GameObject
            // timer extension returns.
            if (GameObject == null || Transform == null)
            {
                return null;
            }

            return GameObject.AttachTimer(duration, onComplete, onUpdate, isLooped, useRealTime);
        }

        public static bool operator !=(ObjectView x, ObjectView y)
        {
            return !CompareView(x, y);
        }

        public static bool operator ==(ObjectView x, ObjectView y)
        {
            return CompareView(x, y);
        }

        public static implicit operator bool(ObjectView exists)
        {
            // Converts to true only for a non-null view that still holds a GameObject, so if
            // (view) is false after Clear.
            return !CompareView(exists, null);
        }

        public override bool Equals(object other)
        {
            var view = other as ObjectView;
            return (view != null
                || other != null
                || other is ObjectView)
                   && CompareView(this, view);
        }

        public override int GetHashCode()
        {
            // Uses the identity hash, matching the reference comparison CompareView applies to two
            // non-null views.
            return RuntimeHelpers.GetHashCode(this);
        }

        private static bool CompareView([CanBeNull]ObjectView lhs, [CanBeNull]ObjectView rhs)
        {
            // The is-null pattern avoids the overloaded ==, which would otherwise recurse back
            // into this method.
            bool lhsIsNull = lhs is null;
            bool rhsIsNull = rhs is null;

            if (rhsIsNull && lhsIsNull)
            {
                return true;
            }

            // When one side is null, equality depends on whether the other view still holds a
            // GameObject, so a cleared view == null is true.
            if (rhsIsNull)
            {
                return lhs.GameObject == null;
            }

            if (lhsIsNull)
            {
                return rhs.GameObject == null;
            }

            // Two non-null views are equal only when they are the same instance, even if both have
            // lost their objects.
            return ReferenceEquals(lhs, rhs);
        }
    }
}
