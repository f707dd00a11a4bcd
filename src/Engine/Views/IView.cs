/*
 * View contract: a view reports its ViewState, creates sub-views under a parent Transform, from a
 * prefab path or on an existing GameObject or Transform, and recycles them. Each creation method
 * has a Type form returning IView and a generic form limited to IView classes. Open and Refresh
 * are async with an optional context, Close is synchronous, and WaitForRecycle yields an object
 * and takes an optional cancellation token.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Engine.Base;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Engine.Views
{
    public interface IView : IBaseObject
    {
        ViewState GetViewState();
        // 嵌套传递父类和子类参数，Context不能为父类,传递父类参数用另外写个接口
        UniTask<T> CreateSubView<T>(Transform parent, object context = null) where T : class, IView;
        UniTask<IView> CreateSubView(System.Type type, Transform parent, object context = null);
        /// <summary>
        /// Adds a prefab path and a loadSync flag that defaults to false.
        /// </summary>
        UniTask<IView> CreateSubView(System.Type type, Transform parent, string prefab, bool loadSync = false,
            object context = null);
        UniTask<T> CreateSubView<T>(Transform parent, string prefab, bool loadSync = false, object context = null) where T : class, IView;

        UniTask<IView> CreateSubViewByGameObject(System.Type type, GameObject go, object context = null);
        UniTask<T> CreateSubViewByGameObject<T>(GameObject go, object context = null) where T : class, IView;
        /// <summary>
        /// Unlike the Create variants, the Activate ones take no context.
        /// </summary>
        UniTask<IView> ActivateSubViewByGameObject(System.Type type, GameObject go);
        UniTask<T> ActivateSubViewByGameObject<T>(GameObject go) where T : class, IView;
        
        UniTask<IView> CreateSubViewByTransform(System.Type type, Transform transform, object context = null);
        UniTask<T> CreateSubViewByTransform<T>(Transform transform, object context = null) where T : class, IView;
        UniTask<IView> ActivateSubViewByTransform(System.Type type, Transform transform);
        UniTask<T> ActivateSubViewByTransform<T>(Transform transform) where T : class, IView;

        void RecycleSubView(IView view);

        Transform TransformFind(string path, bool absolute = false);

        UniTask<bool> Open(object context = null);
        bool Close();
        UniTask<bool> Refresh(object context = null);
        void Recycle();

        UniTask<object> WaitForRecycle(CancellationToken token = default);
    }
}
