using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Reviews through the store page: the URL is opened by the system.
    /// </summary>
    public class ReviewController : IReviewController
    {
        public UniTask Review(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
            }

            return UniTask.CompletedTask;
        }
    }
}
