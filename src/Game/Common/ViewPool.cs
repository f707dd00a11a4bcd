/*
 * A queue of reusable views of one type, shared through one lazily created pool per view type.
 * PreloadViews records the creating view and the parent transform, then tops the queue up to a
 * target count. Dequeue hands out a queued view or creates a new one, and Enqueue returns a view
 * to the pool under the recorded parent. RecycleViews recycles the queued views and forgets the
 * factory and parent. Dequeue on an empty pool needs a factory, so PreloadViews has to run first.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Game.Common
{
    public class ViewPool<TView> where TView : GameObjectView
    {
        private View             _factory;
        private Transform        _parent;
        private Queue<TView>     _objects;

        /// <summary>
        /// Static inside a generic class, so each closed TView type gets its own shared pool.
        /// </summary>
        private static ViewPool<TView> _shared;
        
        public static ViewPool<TView> Shared
        {
            get
            {            
                if (_shared != null)
                {
                    return _shared;
                }

                var pool = new ViewPool<TView>();
                pool.Initialize();
                _shared = pool;
                return _shared;
            }
        }

        private void Initialize()
        {
            _objects = new Queue<TView>();
        }

        public async UniTask PreloadViews(View factory, Transform parent, int count)
        {
            _parent = parent;
            _factory = factory;
            // With 3 views queued and count 5, two views are created. With 5 or more queued, none
            // are created, but the factory and parent are still replaced.
            if (_objects.Count < count)
            {
                var leftCount = count - _objects.Count;
                for (var i = 0; i < leftCount; i++)
                {
                    var view = await _factory.CreateSubView<TView>(parent);
                    Enqueue(view);
                }
            }
        }

        public void RecycleViews()
        {
            // Only views that are still queued get recycled. Views that were dequeued and are in
            // use are not tracked here.
            foreach (var view in _objects)
            {
                view.Recycle();
            }
            _objects.Clear();
            _parent = null;
            _factory = null;
        }

        public void Enqueue(TView view)
        {
            view.PlaceToParent(_parent, false);
            _objects.Enqueue(view);
        }

        public async UniTask<TView> Dequeue()
        {
            if (_objects.Count > 0)
            {
                return _objects.Dequeue();
            }
            var view = await _factory.CreateSubView<TView>(_parent);
            return view;
        }
    }
}
