using Cysharp.Threading.Tasks;

namespace Game
{
    /// <summary>
    /// Asks the player for a store review.
    /// </summary>
    public interface IReviewController
    {
        /// <summary>
        /// Opens the review page at url; completes once it has been opened.
        /// </summary>
        UniTask Review(string url);
    }
}
