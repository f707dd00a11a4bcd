using System.Threading;
using Cysharp.Threading.Tasks;

namespace Hotfix.Engine.Ad
{
    /// <summary>
    /// Two Init overloads exist; the four-string one takes the SDK key, two rewarded keys and the
    /// user id.
    /// </summary>
    public interface IAdManager
    {
        void Init();

        /// <summary>
        /// Awaitable. The int result carries the outcome of the rewarded ad, and the token allows
        /// abandoning the wait.
        /// </summary>
        UniTask<int> ShowRewardedAd(CancellationToken cancellationToken);
        void CountDownLoadDelays();

        /// <summary>
        /// The rewardAKey and rewardBKey parameters supply two separate rewarded ad unit keys.
        /// </summary>
        void Init(string sdkKey, string rewardAKey, string rewardBKey, string uid);

        /// <summary>
        /// 显示Banner
        /// </summary>
        void ShowBanner(string bannerKey);
        /// <summary>
        /// 隐藏Banner
        /// </summary>
        void HideBanner();
        /// <summary>
        /// 初始化插屏广告(只需初始化一次)
        /// </summary>
        /// <param name="interstitialKey"></param>
        void InitializeInterstitialAds(string interstitialKey);
        /// <summary>
        /// 展示插屏广告
        /// </summary>
        void ShowInterstitial();

        /// <summary>
        /// 闪屏广告
        /// </summary>
        void ShowOpenAdIfReady();
    }
}
