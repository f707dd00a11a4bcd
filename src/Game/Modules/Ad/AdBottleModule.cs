/*
 * Controls a rewarded-ad bottle whose Enable or Disable state is saved per player UID in
 * PlayerPrefs. When the game is entered and function setting 2006 equals 1, the saved state is
 * loaded and a loop timer with interval 1 starts. Each tick turns a disabled bottle to Enable once
 * the AdBottle UI block is unlocked and the bottle ad may show, then saves the state and
 * dispatches AdBottleCreated. ReceiveBottle sets it back to Disable, grants the configured Diamond
 * and Gold rewards, and dispatches UIPlayEffect and then AdBottleReceived, after which the timer
 * can enable it again.
 */
using System;
using Game.Common;
using Game.Constant;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.UIDef;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using vFrame.Core.Events;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Ad
{
    public class AdBottleModule : ModuleBase
    {
        /// <summary>
        /// Both keys are read and written together with the player UID, so each account has its own
        /// entries.
        /// </summary>
        private const string PrefsKeyState = "AdBottleState";
        private const string PrefsKeyStamp = "AdBottleReceivedStamp";
        private PlayerModule _playerModule;
        private UiBlockingModule _blockingModule;

        /// <summary>
        /// Module references are fetched here, so loading data and the timer ticks depend on
        /// activation having run first.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            _playerModule = GetModule<PlayerModule>();
            _blockingModule = GetModule<UiBlockingModule>();
        }

        /// <summary>
        /// The loop timer is removed along with the module so no further ticks run after
        /// deactivation.
        /// </summary>
        protected override void OnDeactivate()
        {
            StopTimer();
            base.OnDeactivate();
        }

        [Event(EventIdDef.EnterGame)]
        public void OnEnterGame(IEvent e)
        {
            var configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();
            // When the setting isn't 1, nothing is loaded and no timer starts, so the bottle is
            // never enabled.
            if (FunctionUtils.GetIntValue(2006) == 1)
            {
                LoadAdBottleData();
                StartTimer();
            }
        }

        private void LoadAdBottleData()
        {
            _state = (AdBottleState) PlayerPrefsUtils.GetInt(PrefsKeyState, _playerModule.UID);
            // A missing stamp reads as "0"; if the stored text fails to parse, _receivedStamp
            // keeps its current value.
            if (long.TryParse(PlayerPrefsUtils.GetString(PrefsKeyStamp, _playerModule.UID, "0"), out var stamp))
            {
                _receivedStamp = stamp;
            }
        }

        private void SaveAdBottleStamp()
        {
            PlayerPrefsUtils.SetString(PrefsKeyStamp, _playerModule.UID, _receivedStamp.ToString());
            PlayerPrefsUtils.Save();
        }

        private void SaveAdBottleState()
        {
            PlayerPrefsUtils.SetInt(PrefsKeyState, _playerModule.UID, (int) _state);
            PlayerPrefsUtils.Save();
        }

        public AdBottleState GetBottleState()
        {
            var configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();
            // The setting is checked on every call, so when it isn't 1 this reports Disable
            // whatever state was saved.
            if (FunctionUtils.GetIntValue(2006) == 1)
            {
                return _state;
            }

            return AdBottleState.Disable;
        }

        public void ReceiveBottle(UnityEngine.Vector3 position)
        {
            // Disable is saved before any reward is granted, so a repeated call returns here and
            // rewards are given once per enable.
            if (_state == AdBottleState.Disable) return;
            _state = AdBottleState.Disable;
            SaveAdBottleState();
            AdvertisingUtils.PlayRewardAdFinish(AdvertisingType.BottleAd, _playerModule.UID);
            var context = new UIPlayEffectEventContext(position, 0);
            // The reward setting is a '|'-separated list of item strings; each is parsed into a
            // type and value, and only Diamond and Gold entries are granted and shown, while other
            // types are skipped.
            var rewards = FunctionUtils.GetStringValue(78).Split(new[] {'|'});
            foreach (var itemStr in rewards)
            {
                RewardUtils.ParseItemString(itemStr, out var type, out var value, out _);
                var rewardType = (RewardTypeDef) type;
                switch (rewardType)
                {
                    case RewardTypeDef.Diamond:
                        var resourceContext = new ResourcesContext(ResourceType.Diamond, value);
                        context.ResourcesContexts.Add(resourceContext);
                        _playerModule.AddPlayerResources(ResourceType.Diamond, value, 800, true);
                        break;
                    case RewardTypeDef.Gold:
                        resourceContext = new ResourcesContext(ResourceType.Gold, value);
                        context.ResourcesContexts.Add(resourceContext);
                        _playerModule.AddPlayerResources(ResourceType.Gold, value, 800, true);
                        break;
                }
            }

            // UIPlayEffect carries the given position and the collected resource contexts, and it
            // is sent before AdBottleReceived.
            var eventDispatcher = Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            eventDispatcher.DispatchEvent(EventIdDef.UIPlayEffect, context);
            eventDispatcher.DispatchEvent(EventIdDef.AdBottleReceived);
        }

        private void StartTimer()
        {
            // Any earlier loop is removed first, so repeated EnterGame events leave only one timer
            // running.
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }

            _timerHandle = LoopCall(TimerInterval, TimerAction, true);
        }

        private void StopTimer()
        {
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }

            // Zero marks that no timer is registered; both StartTimer and StopTimer test for a
            // positive handle.
            _timerHandle = 0;
        }

        private void TimerAction()
        {
            // An enabled bottle waits to be received; ticks change nothing until ReceiveBottle
            // disables it.
            if (_state == AdBottleState.Enable)
            {
                return;
            }

            var state = _blockingModule.GetLockState(UiBlockType.AdBottle);
            if (!state.IsUnLocked())
            {
                return;
            }

            if (!AdvertisingUtils.CanShowAdvertising(AdvertisingType.BottleAd, _playerModule.UID))
            {
                return;
            }

            // Reached only when the UI block is unlocked and the ad check passes; the saved state
            // is what LoadAdBottleData restores on the next EnterGame.
            _state = AdBottleState.Enable;
            SaveAdBottleState();
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.AdBottleCreated);
        }

        private const float TimerInterval = 1f;
        private int _timerHandle;
        private AdBottleState _state;
        private long _receivedStamp;
    }
}
