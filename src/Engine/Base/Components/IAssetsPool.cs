/*
 * Asset loading contract limited to UnityEngine.Object types, with a synchronous loader and a
 * cancellable UniTask loader.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Base;
using UnityEngine;

namespace Hotfix.Engine.Base.Components
{
    public interface IAssetsPool
    {
        T LoadAsset<T>(string path) where T : Object;
        UniTask<T> LoadAssetAsync<T>(string path, CancellationToken token) where T : Object;

        void RemoveAllAssets();
    }
}
