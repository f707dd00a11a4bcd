using Hotfix.Engine.Views;
using UnityEngine;

namespace Hotfix.Engine.UI
{
    /// <summary>
    /// The bool results report whether the placement succeeded.
    /// </summary>
    public interface IUIPanel : IUIView
    {
        /// <summary>
        /// 放置到ui canvas上
        /// </summary>
        bool PlaceToCanvas();
        /// <summary>
        /// 放置到ui cache上
        /// </summary>
        bool PlaceToCache();
    }
}
