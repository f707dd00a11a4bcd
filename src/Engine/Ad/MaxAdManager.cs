/*
 * Implements IAdManager over the AppLovin MAX SDK through AdMaxAdapter for rewarded, interstitial
 * and app-open ads; the banner members are empty. Activate creates the AdView, whose repeating
 * timer calls CountDownLoadDelays to run deferred reloads after failed loads. Init reads the unit
 * keys from the SDK manager and starts the SDK. Rewarded callbacks are attached, and both rewarded
 * units loaded, only once the SDK reports it is initialized. ShowRewardedAd returns a task backed
 * by _uniSource, which the SDK callbacks later complete with 0 when a reward is granted or 1
 * otherwise; only one request can be pending at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Game.Core.Ad;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Manager;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Player;


namespace Hotfix.Engine.Ad
{
    /// <summary>
    /// The show path and the SDK callbacks share _uniSource, _isShowingReward and the retry
    /// counters, and the callbacks arrive whenever the SDK fires them.
    /// </summary>
    public class MaxAdManager : ClientManager, IAdManager
    {
        /// <summary>
        /// Completion source of the single pending rewarded request; null means no request is
        /// pending. The reward, hide and display-failure callbacks set it back to null after
        /// completing it.
        /// </summary>
        private UniTaskCompletionSource<int> _uniSource;
        /// <summary>
        /// Set once the SDK start has been requested, not when the SDK reports ready; Activate and
        /// Deactivate clear it.
        /// </summary>
        private bool                         _hasInit;
        private string                       _rewardAKey;
        private string                       _rewardBKey;
        private string                       _bannerKey;
        private bool                         _isShowingBanner;
        private string                       _interstitialKey;

        //Retry logic for ad requests
        private int    retryAttempt;
        /// <summary>
        /// Consecutive rewarded load failures, one counter shared by both rewarded units.
        /// </summary>
        private int    _rewardedRetryAttempt;
        /// <summary>
        /// Timer ticks left until the next retry load; 0 means nothing is scheduled.
        /// </summary>
        private int    _loadRewardAdDelayTicks;
        private int    _loadInterstitialAdDelayTicks;
        private int    _adWatchTimes;
        private double _adRevenue;
        private AdView _adView;
        private CancellationTokenSource _cts;
        /// <summary>
        /// True from the moment a rewarded ad is shown until it is hidden, fails to display or the
        /// show throws.
        /// </summary>
        private bool   _isShowingReward;
        /// <summary>
        /// Clears _hasInit so that Init runs the SDK setup again after a reactivation, and replaces
        /// the token source so a later Deactivate can cancel the view creation.
        /// </summary>
        public  override async UniTask Activate()
        {
            _hasInit = false;
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            var view = await View.CreateTopView<AdView>(_cts.Token);
            _adView = view;
        }

        public override UniTask Deactivate()
        {
            if (_cts != null)
            {
                // Cancelling passes the cancellation to a CreateTopView that is still awaiting
                // this token.
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
            UnsubscribeRewardedAdEvents();
            // A caller still awaiting ShowRewardedAd sees its task canceled instead of waiting for
            // callbacks that are no longer attached.
            _uniSource?.TrySetCanceled();
            _uniSource      = null;
            _isShowingReward  = false;
            _hasInit          = false;
            return UniTask.CompletedTask;
        }

        #region IAdManager Implementation

        /// <summary>
        /// Reads the unit keys from the "ad" section of the SDK config, using empty strings when
        /// absent, and starts the SDK with a fixed user id. Unlike the other overload, it also sets
        /// up interstitials.
        /// </summary>
        public void Init()
        {
            var sdkManager = Singleton<HotfixApp>.Instance().GetSdkManager();
            var appId        = sdkManager.GetStringValue("ad", "appId",        "");
            var rewardAKey   = sdkManager.GetStringValue("ad", "posId1",       "");
            var rewardBKey   = sdkManager.GetStringValue("ad", "posId2",       "");
            var interstitialKey = sdkManager.GetStringValue("ad", "interstitialKey", "");
            // Stored for the app-open methods below, which pass it to AdMaxAdapter exactly as read
            // here.
            _openAdKey = sdkManager.GetStringValue("ad", "openAdKey", "");

            InitApplovInSdk(appId, rewardAKey, rewardBKey, "1001");
            InitializeInterstitialAds(interstitialKey);
        }

        /// <summary>
        /// Starts only the SDK and rewarded ads with caller-supplied values; interstitials are set
        /// up only if InitializeInterstitialAds is called separately.
        /// </summary>
        public void Init(string sdkKey, string rewardAKey, string rewardBKey, string uid)
        {
            InitApplovInSdk(sdkKey, rewardAKey, rewardBKey, uid);
        }

        public void InitBannerAd(string bannerKey)
        {
            // 暂不实现Banner，view中无对应的和Banner相关的逻辑
        }

        public void ShowBanner(string bannerKey) { }
        public void HideBanner() { }

        private void OnBannerAdLoadedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo) { }
        private void OnBannerAdLoadFailedEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo) { }
        private void OnBannerAdClickedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo) { }
        private void OnBannerAdRevenuePaidEvent(string adUnitId, MaxSdkBase.AdInfo adInfo) { }
        private void OnBannerAdExpandedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo) { }
        private void OnBannerAdCollapsedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo) { }

        #region Interstitial Ad Methods
        public void InitializeInterstitialAds(string interstitialKey)
        {
            // The stored key is used by every later interstitial load and show.
            _interstitialKey = interstitialKey;
            
            // Attach callbacks
            MaxSdkCallbacks.Interstitial.OnAdLoadedEvent         += OnInterstitialLoadedEvent;
            MaxSdkCallbacks.Interstitial.OnAdLoadFailedEvent     += OnInterstitialLoadFailedEvent;
            MaxSdkCallbacks.Interstitial.OnAdDisplayFailedEvent  += OnInterstitialFailedToDisplayEvent;
            MaxSdkCallbacks.Interstitial.OnAdDisplayedEvent      += OnInterstitialDisplayedEvent;
            MaxSdkCallbacks.Interstitial.OnAdHiddenEvent         += OnInterstitialHiddenEvent;
            MaxSdkCallbacks.Interstitial.OnAdClickedEvent        += OnInterstitialClickedEvent;
            
            // Load the first interstitial
            LoadInterstitial();
        }

        private void LoadInterstitial()
        {
            AdMaxAdapter.LoadInterstitial(_interstitialKey);
        }
        
        private void OnInterstitialLoadedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            // Interstitial ad is ready for you to show. MaxSdk.IsInterstitialReady(adUnitId) now returns 'true'.

            // Reset retry attempt
            retryAttempt = 0;
        }

        private void OnInterstitialLoadFailedEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo)
        {
            // Interstitial ad failed to load. We recommend retrying with exponentially higher delays up to a maximum delay (in this case 64 seconds).

            retryAttempt++;
            // The exponent is capped at 6: failures 1, 2 and 3 give 2, 4 and 8 ticks, and the
            // seventh and later failures give 64.
            double retryDelay = Math.Pow(2, Math.Min(6, retryAttempt));
            // Not loaded here; CountDownLoadDelays counts this down and reloads when it reaches
            // zero.
            _loadInterstitialAdDelayTicks = (int)retryDelay;
        }

        private void OnInterstitialDisplayedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {

        }

        private void OnInterstitialFailedToDisplayEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo, MaxSdkBase.AdInfo adInfo)
        {
            // Interstitial ad failed to display. AppLovin recommends that you load the next ad.
            LoadInterstitial();
        }

        private void OnInterstitialClickedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo) { }
        
        private void OnInterstitialHiddenEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            // Interstitial ad is hidden. Pre-load the next ad.
            LoadInterstitial();
        }
        #endregion

        public void ShowInterstitial()
        {
            AdMaxAdapter.ShowInterstitial(_interstitialKey);
        }

        public bool IsInGdpr()
        {
            return AdMaxAdapter.IsInGdpr();
        }

        public void ShowGdpr() { }

        #endregion

        #region Init

        /// <summary>
        /// Runs only while _hasInit is false, so later calls return without changing the keys. The
        /// rewarded keys are stored here, and rewarded setup waits for the SDK's initialized event,
        /// which then loads both units with these keys.
        /// </summary>
        public void InitApplovInSdk(
            string sdkKey, 
            string rewardAKey, 
            string rewardBKey, 
            string uid)
        {
            if (_hasInit)
            {
                return;
            }

            Debug.Log("Begin init MaxSdk.......");

            // Initialize the SDK/Mediation adapters with a callback - this callback will be invoked once all ad unit IDs are loaded
            MaxSdkCallbacks.OnSdkInitializedEvent += (MaxSdkBase.SdkConfiguration sdkConfiguration) =>
            {
                Debug.Log("MaxSdk has Inited");
                InitRewardedAd();
            };
            // Initialize the SDK/Mediation adapters with a callback - this callback will be invoked once all ad unit IDs are loaded
            AdMaxAdapter.SetSdkKey(sdkKey);
            AdMaxAdapter.SetUserId(uid);
            AdMaxAdapter.SetTestDeviceAdvertisingIdentifiers( new[] {"<TEST_DEVICE_ADVERTISING_ID>"} );
            AdMaxAdapter.InitializeSdk();
            this._rewardAKey = rewardAKey;
            this._rewardBKey = rewardBKey;
            _hasInit         = true;
        }

        private string _openAdKey;

        /// <summary>
        /// Loads the next app-open ad after one is dismissed, so a later ShowOpenAdIfReady finds it
        /// ready.
        /// </summary>
        public void OnAppOpenDismissedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            AdMaxAdapter.LoadAppOpenAd(_openAdKey);
        }

        public  void ShowOpenAdIfReady()
        {
            // If nothing is ready, only a load is started; the ad is shown on a later call, not
            // when the load finishes.
            if (AdMaxAdapter.IsAppOpenAdReady(_openAdKey))
                AdMaxAdapter.ShowAppOpenAd(_openAdKey);
            else
                AdMaxAdapter.LoadAppOpenAd(_openAdKey);
        }

        public void InitBannerAd()
        {
        }
        #endregion

        /// <summary>
        /// Runs on AdView's 0.3 second timer, so each tick of delay lasts about 0.3 real seconds.
        /// A 64 count waits about 19 seconds.
        /// </summary>
        public void CountDownLoadDelays()
        {
            // Each counter is decremented only while positive, so 0 leaves nothing scheduled, and
            // reaching 0 fires one reload.
            if (_loadRewardAdDelayTicks > 0)
            {
                _loadRewardAdDelayTicks--;
                if (_loadRewardAdDelayTicks <= 0)
                {
                    // Reloads both rewarded units; LoadRewardedAd skips any unit that is already
                    // ready.
                    LoadRewardAdAll();
                    _loadRewardAdDelayTicks = 0;
                }
            }
            if (_loadInterstitialAdDelayTicks > 0)
            {
                _loadInterstitialAdDelayTicks--;
                if (_loadInterstitialAdDelayTicks <= 0)
                {
                    LoadInterstitial();
                    _loadInterstitialAdDelayTicks = 0;
                }
            }
        } 

        #region Ad call

        #region Applovin Rewarded Video

        /// <summary>
        /// Consecutive rewarded load failures allowed before automatic retries stop; a later
        /// LoadRewardAdAll from ShowRewardedAd still starts new loads.
        /// </summary>
        private readonly int maxRewardedRetryAttempt = 10;

        /// <summary>
        /// 观看激励视频，获取广告奖励
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public UniTask<int> ShowRewardedAd(CancellationToken cancellationToken)
        {
            UniTaskCompletionSource<int> localSource;
            try
            {
                // A second request while one is pending gets an immediate 1 and leaves the pending
                // request untouched.
                if (_uniSource != null)
                {
                    Debug.Log("MaxSdk: Previous ad request is still pending");
                    return UniTask.FromResult(1);
                }

                _uniSource = new UniTaskCompletionSource<int>();
                // Captured locally so the cancel callback completes this request's source even
                // after the field has been cleared or replaced.
                localSource = _uniSource;
                
                // Cancellation cancels the task only if no callback has completed it yet, since
                // TrySetCanceled has no effect on a completed source.
                cancellationToken.Register(() =>
                {
                    localSource.TrySetCanceled(cancellationToken);
                });
                
                // Players who bought ad removal are granted the reward (0) without any ad being
                // shown.
                if (Singleton<HotfixApp>.Instance().GetModuleManager()
                                        .GetModule<PlayerModule>().HasBuyNoAds(out _))
                {
                    return FinishTask(0);
                }

                // 检查SDK是否已初始化
                if (!_hasInit)
                {
                    Debug.LogError("MaxSdk, the sdk is not init!");
                    return FinishTask(1);
                }
                
                // Reached while an ad is still on screen but _uniSource is null, such as after the
                // reward callback has cleared it and before the ad is hidden; the new request
                // completes with 1.
                if (_isShowingReward)
                {
                    Debug.LogError("MaxSdk the video is showing!!!");
                    return FinishTask(1);
                }
                
                // 检查广告是否准备好
                if (AdMaxAdapter.IsRewardedAdReady(_rewardAKey))
                {
                    Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>().LogAdViewStart();
                    _isShowingReward = true;
                    // The waiting panel covers the gap until the ad is displayed, fails to
                    // display, or the show throws.
                    StartUIState();
                    AdMaxAdapter.ShowRewardedAd(_rewardAKey);
                    return _uniSource.Task;
                }
                if (AdMaxAdapter.IsRewardedAdReady(_rewardBKey))
                {
                    Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>().LogAdViewStart();
                    _isShowingReward = true;
                    StartUIState();
                    AdMaxAdapter.ShowRewardedAd(_rewardBKey);
                    return _uniSource.Task;
                }
                
                // Neither unit is ready, so loads are started for a later request and this one
                // returns 1 now.
                LoadRewardAdAll();
                
                // 广告未准备好
                Debug.LogError("MaxSdk the video is not ready!");
                return FinishTask(1);
            }
            catch (Exception e)
            {
                // Any exception clears the showing flag and hides the waiting panel so the next
                // request is not blocked, then the request completes with 1.
                Debug.LogError($"MaxSdk ShowRewardedAd error: {e.Message}");
                _isShowingReward  = false;
                RecyleUIState();
                return FinishTask(1);
            }
        }

        private void StartUIState()
        {
            Singleton<HotfixApp>.Instance().GetUIManager().ShowWaitingPanel();
        }

        private void RecyleUIState()
        {
            Singleton<HotfixApp>.Instance().GetUIManager().HideWaitingPanel();
        }

        /// <summary>
        /// Completes the pending source unless a cancellation already did, returns its task and
        /// clears the field so the next request can start. With no source it returns an already
        /// completed result.
        /// </summary>
        private UniTask<int> FinishTask(int result)
        {
            // 只有当任务还没完成时才设置结果
            _uniSource?.TrySetResult(result);
            var task = _uniSource?.Task ?? UniTask.FromResult(result);
            _uniSource = null;
            return task;
        }

        private void UnsubscribeRewardedAdEvents()
        {
            // Removing a handler that was never added has no effect on a C# event, so this can run
            // from Deactivate before InitRewardedAd has attached anything.
            MaxSdkCallbacks.Rewarded.OnAdLoadedEvent         -= OnRewardedAdLoadedEvent;
            MaxSdkCallbacks.Rewarded.OnAdLoadFailedEvent     -= OnRewardedAdLoadFailedEvent;
            MaxSdkCallbacks.Rewarded.OnAdDisplayFailedEvent  -= OnRewardedAdDisplayFailedEvent;
            MaxSdkCallbacks.Rewarded.OnAdClickedEvent        -= OnRewardedAdClickedEvent;
            MaxSdkCallbacks.Rewarded.OnAdDisplayedEvent      -= OnRewardedAdDisplayedEvent;
            MaxSdkCallbacks.Rewarded.OnAdHiddenEvent         -= OnRewardedAdHiddenEvent;
            MaxSdkCallbacks.Rewarded.OnAdReceivedRewardEvent -= OnRewardedAdReceivedRewardEvent;
            MaxSdkCallbacks.Rewarded.OnAdRevenuePaidEvent    -= OnRewardedAdRevenuePaidEvent;
        }

        private void InitRewardedAd()
        {
            Debug.LogError("MaxSdk InitRewardedAd");
            // Unsubscribing first keeps each handler attached only once, even if the SDK reports
            // initialization more than once.
            UnsubscribeRewardedAdEvents();
            // Attach callbacks
            MaxSdkCallbacks.Rewarded.OnAdLoadedEvent         += OnRewardedAdLoadedEvent;
            MaxSdkCallbacks.Rewarded.OnAdLoadFailedEvent     += OnRewardedAdLoadFailedEvent;
            MaxSdkCallbacks.Rewarded.OnAdDisplayFailedEvent  += OnRewardedAdDisplayFailedEvent;
            MaxSdkCallbacks.Rewarded.OnAdClickedEvent        += OnRewardedAdClickedEvent;
            MaxSdkCallbacks.Rewarded.OnAdDisplayedEvent      += OnRewardedAdDisplayedEvent;
            MaxSdkCallbacks.Rewarded.OnAdHiddenEvent         += OnRewardedAdHiddenEvent;
            MaxSdkCallbacks.Rewarded.OnAdReceivedRewardEvent += OnRewardedAdReceivedRewardEvent;
            MaxSdkCallbacks.Rewarded.OnAdRevenuePaidEvent    += OnRewardedAdRevenuePaidEvent;

            LoadRewardAdAll();
        }

        private void LoadRewardedAd(string adUnitId)
        {
            // Skips a unit that already holds a loaded ad.
            if (AdMaxAdapter.IsRewardedAdReady(adUnitId))
            {
                return;
            }
            AdMaxAdapter.LoadRewardedAd(adUnitId);

        }

        private void LoadRewardAdAll()
        {
            LoadRewardedAd(_rewardAKey);
            LoadRewardedAd(_rewardBKey);
        }

        // 加载成功
        private void OnRewardedAdLoadedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            // Reset retry attempt
            _rewardedRetryAttempt = 0;
            Debug.LogError($"Load Ad success. info:{adInfo.ToString()}" );
        }

        // 加载失败
        private void OnRewardedAdLoadFailedEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo)
        {
            Debug.LogError($"Load Rewarded Error. errorCode is:{errorInfo?.ToString()}");
            _rewardedRetryAttempt++;
            // From the tenth consecutive failure on, no retry is scheduled.
            if (_rewardedRetryAttempt >= maxRewardedRetryAttempt)
                return;
            
            // Failures 1 to 9 wait 2, 4 and so on up to 512 ticks, and each new schedule
            // overwrites any countdown already running.
            double retryDelay = Math.Pow(2, _rewardedRetryAttempt);
            _loadRewardAdDelayTicks = (int)retryDelay;
        }

        // 已加载的视频显示失败
        private void OnRewardedAdDisplayFailedEvent(string adUnitId, MaxSdkBase.ErrorInfo errorInfo, MaxSdkBase.AdInfo adInfo)
        {
            Debug.LogError($"Display Rewarded Error. errorCode is:{errorInfo.Message}");
            // A display failure counts as no reward (1).
            _uniSource?.TrySetResult(1);
            _uniSource = null;
            // Reloads only the unit that failed, and does so at once.
            LoadRewardedAd(adUnitId);
            _isShowingReward     = false;
            RecyleUIState();
        }

        // 视频已显示
        private void OnRewardedAdDisplayedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            Debug.LogError("Rewarded Ad displayed");
            // Only hides the waiting panel; the request stays pending until the reward or hide
            // callback.
            RecyleUIState();
        }

        private void OnRewardedAdClickedEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            UnityEngine.Debug.Log("Reward ad clicked");
        }

        // Rewarded Ad Received Reward Callback
        private void OnRewardedAdReceivedRewardEvent(string adUnitId, MaxSdkBase.Reward reward, MaxSdkBase.AdInfo adInfo)
        {
            UnityEngine.Debug.Log("Rewarded ad received reward");
            // Completes with 0 and clears the field, so the 1 set later in OnRewardedAdHiddenEvent
            // finds no source and the reward result stands.
            _uniSource?.TrySetResult(0);
            _uniSource = null;
            Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>().LogAdViewFinish();

        }

        //收益
        private void OnRewardedAdRevenuePaidEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            // Revenue is formatted with the invariant culture, so the decimal separator is a
            // period whatever the device locale is.
            var adRevenue = new Dictionary<string, string>
            {
                { "ad_platform", "applovin" },
                { "ad_source", adInfo.NetworkName },
                { "ad_format", adInfo.AdFormat },
                { "ad_unit_name", adInfo.AdUnitIdentifier },
                { "value", adInfo.Revenue.ToString(CultureInfo.InvariantCulture) },
                { "currency", "USD" },
            };
            vFrame.Core.Loggers.Logger.Error("OnRewardedAdRevenuePaidEvent value: {0}", adRevenue["value"]);
            Singleton<HotfixApp>.Instance().GetModuleManager();
            var eventLogManager = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>();
            var playerManager   = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<PlayerModule>();
            eventLogManager.LogAdImpression(adRevenue);
            // The stored ad count and cumulative revenue are raised before both are read back
            // below.
            playerManager.AddAdCount(1);
            //累计广告收入
            playerManager.AddAdRevenue(adInfo.Revenue);
            var playAdCount = Singleton<HotfixApp>.Instance()
                                                  .GetModuleManager().GetModule<PlayerModule>().PlayAdCountV2;
            var adRevenueFinal = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<PlayerModule>().AdRevenue;
            // When PlayAdCountV2 is 1, 3, 5, 10 or 20, the event's value is replaced by the
            // cumulative AdRevenue and milestone events are logged; other counts log only the
            // impression above.
            switch (playAdCount)
            {
                case 1:
                case 3:
                case 5:
                case 10:
                case 20:
                    adRevenue["value"] = adRevenueFinal.ToString(CultureInfo.InvariantCulture);
                    eventLogManager.LogAdRewardVideoValue(playAdCount, adRevenue);
                    eventLogManager.LogAdRewardVideo(playAdCount);
                    break;
            }
            //每日
            playerManager.AddAdDailyCount(playerManager.AdType, 1);
            playerManager.AddAdDailyRevenue(adInfo.Revenue);
        }

        // 视频被关闭
        private void OnRewardedAdHiddenEvent(string adUnitId, MaxSdkBase.AdInfo adInfo)
        {
            UnityEngine.Debug.Log("Rewarded ad dismissed");
            // If no reward was granted first, the request finishes with 1; either way the showing
            // flag is cleared and the hidden unit is reloaded.
            _uniSource?.TrySetResult(1);
            _uniSource = null;
            _isShowingReward    = false;
            RecyleUIState();
            // Rewarded ad is hidden. Pre-load the next ad
            LoadRewardedAd(adUnitId);
        }
        #endregion
        #endregion
    }
}
