/*
 * Tracks which praise (review) conditions have fired and grants the reward for rating the game. On
 * entering the game it builds one PraiseInfo per comment config record, restores done flags and
 * the day tag from saved data, then registers a merge, build or area trigger for each entry plus a
 * trigger for the praise dialog. When a trigger fires, its entry is marked done and a praise task
 * event goes out at most once per server day. A reward stored by SetReward is granted once, by the
 * review-success callback or when the game regains focus. GetPraiseData writes the done ids and
 * day tag back for saving.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Praise;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.CommentConf;
using Game;
using Game.Core.Configs;
using vFrame.Core.Events;
using Usdk;
using System.Collections.Generic;
using System;
using Clientproto;
using Hotfix.Engine;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Scenes;
using vFrame.Core.Loggers;

namespace Hotfix.Game.Modules.Praise
{
    public class PraiseModule : ModuleBase
    {
        private readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();
        /// <summary>
        /// Keyed by comment config Id and rebuilt on every enter-game; State marks an entry whose
        /// condition has already fired.
        /// </summary>
        private readonly Dictionary<int,PraiseInfo> _praiseInfos = new Dictionary<int, PraiseInfo>();
        private readonly Dictionary<int,CommentConf_Address_Record> _praiseAddress = new Dictionary<int, CommentConf_Address_Record>();
        /// <summary>
        /// Trigger handle per praise Id, which the callback looks up to remove itself; the entry is
        /// set to null after removal.
        /// </summary>
        private readonly Dictionary<int, IUniversalTrigger> _trigger = new Dictionary<int, IUniversalTrigger>();

        private const long OneDayTime = 86400;
        /// <summary>
        /// Start of the last day, the server stamp rounded down to OneDayTime, on which a praise
        /// task was dispatched; saved and restored through Clientproto.Praise.
        /// </summary>
        private long _day;

        private bool hasRated = true;
        /// <summary>
        /// Reward waiting to be granted; it is consumed once by SendReward or OnGameFocusChange,
        /// whichever runs first.
        /// </summary>
        private PraiseReward _praiseReward;

        [Event(EventIdDef.EnterGameAfter)]
        public void OnEnterGame(IEvent e)
        {
            var context = e.GetContext() as EnterGameContext;
            // No saved praise data means a fresh start with day tag 0, so the first condition that
            // fires can dispatch.
            if (context.Data.Praise == null)
            {
                _day = 0;
                SetInitPraiseInfo();
            }
            else
            {
                SetPraiseInfoByServerData(context.Data.Praise);
            }
            // Address records and triggers are set up after praise info, so Register walks the
            // final dictionary.
            SetAddressAndRewardInfo();
            Register();
        }

        private void SetInitPraiseInfo()
        {
            _praiseInfos.Clear();
            _reader.TraverseAllRecord<CommentConf_Comment_Record>(s =>
            {
                PraiseInfo praiseInfo = new PraiseInfo
                {
                    Config = s,
                    State = false,
                };
                // Add throws if two comment records share an Id.
                _praiseInfos.Add(s.Id, praiseInfo);
            });
        }

        /// <summary>
        /// Ids in the saved list that no longer exist in the current config are skipped.
        /// </summary>
        private void SetPraiseInfoByServerData(Clientproto.Praise data)
        {
            // Rebuilding the defaults first leaves any id missing from the saved list as not done.
            SetInitPraiseInfo();
            foreach (var k in data.PraiseList)
            {
                if (_praiseInfos.ContainsKey(k))
                {
                    _praiseInfos[k].State = true;
                }
            }
            _day = data.LastPraiseDay;
        }

        private void SetAddressAndRewardInfo()
        {
            _praiseAddress.Clear();
            _reader.TraverseAllRecord<CommentConf_Address_Record>(s =>
            {
                _praiseAddress.Add(s.Id, s);
            });
        }

        public PraiseInfo GetPraiseInfo(int id)
        {
            // Throws KeyNotFoundException for an id that is not in the comment config.
            return _praiseInfos[id];
        }

        public CommentConf_Address_Record GetAddressAndRewardInfo(int id)
        {
            return _praiseAddress[id];
        }
        private void Register()
        {
            foreach (var k in _praiseInfos)
            {
                RegisterOne(k.Value);
            }
            // Besides the per-entry triggers, one PopUpPraise trigger shows PraiseDialog as a
            // non-overlayable top view at low priority.
            GetModule<UniversalTriggerModule>().AddTrigger(TriggerTypeDef.PopUpPraise,
                UniversalTriggerArgs.Empty,
                new UTHCreateNonOverlayableTopView<PraiseDialog>(true, TriggerPriorityDef.Low));
        }

        private void RegisterOne(PraiseInfo info)
        {
            var utm = GetModule<UniversalTriggerModule>();
            Action<IUniversalTrigger> callBack = trigger =>
            {
                // If the condition fires again after the entry is done, the callback only removes
                // its own trigger and clears its slot.
                if (info.State)
                {
                    utm.RemoveTrigger(_trigger[info.Config.Id]);
                    _trigger[info.Config.Id] = null;
                    return;
                }
                // State is set before the day check, so an entry counts as done even when a task
                // was already sent today and none is sent for it.
                info.State = true;
                var time = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
                // Rounds the stamp down to a multiple of 86400, so 172900 becomes 172800 and every
                // stamp within that span compares equal to _day.
                time -= time % OneDayTime;
                if (_day == time)
                {
                    return;
                }
                _day = time;
                // The task event is sent only when the Comment function value is 1, but _day has
                // already been updated either way.
                if (FunctionUtils.GetIntValue((int)FunctionIdDef.Comment) == 1)
                {
                    GameApp.Instance().GetEventDispatcher()
                        .DispatchEvent(SysEventIdDef.PraiseTask, info.Config.Id);
                }
            };
            // Config Type picks the trigger kind and Condition is its argument. Any other type
            // gets no trigger and no _trigger entry, so its callback never runs.
            switch ((PraiseType)info.Config.Type)
            {
                case PraiseType.Merge:
                    _trigger[info.Config.Id] = utm.AddTrigger(TriggerTypeDef.MergeGoods,
                        new UTAMergeGoods(info.Config.Condition),
                        callBack);
                    break;
                case PraiseType.Build:
                    _trigger[info.Config.Id] = utm.AddTrigger(TriggerTypeDef.CompleteBuildGoods,
                        new UTACompleteBuildGoods(info.Config.Condition),
                        callBack);
                    break;
                case PraiseType.UnLockArea:
                    _trigger[info.Config.Id] = utm.AddTrigger(TriggerTypeDef.ActiveSpecifiedArea,
                        new UTAActiveSpecifiedArea(info.Config.Condition),
                        callBack);
                    break;
            }
        }

        public void SetReward(PraiseReward reward)
        {
            // Replaces any reward that is still pending.
            _praiseReward = reward;
        }

        public void SetDayTag(long day)
        {
            // Overwrites the day tag directly; the next callback dispatches only if its rounded
            // stamp differs from this value.
            _day = day;
        }

        private void OnCallBack(int arg1, string arg2)
        {
            Logger.Info("Praise", new object[] { "Praise callback, result: {0}, params: {1}", arg1, arg2 });
            // Only ReviewSucc grants the pending reward. Other listed codes just set hasRated or
            // show a text notice, and unlisted codes are ignored.
            switch ((UsdkCallBackErrorCode)arg1)
            {
                case UsdkCallBackErrorCode.ReviewCompleted:
                    hasRated = true;
                    break;
                case UsdkCallBackErrorCode.RewiewNotCompleted:
                    hasRated = false;
                    break;
                case UsdkCallBackErrorCode.ReviewSucc:
                    hasRated = true;
                    SendReward();
                    break;
                case UsdkCallBackErrorCode.ReviewCancel:
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_PAY_USER_CANCELED");
                    break;
            }
        }

        private void SendReward()
        {
            if (_praiseReward != null)
            {
                var playerModule = GetModule<PlayerModule>();
                UIPlayEffectEventContext context =
                    new UIPlayEffectEventContext(_praiseReward.RewardTransform, 0);
                // Only Diamond and Gold grant anything; any other type is still cleared below
                // without granting.
                switch ((PraiseInfoDef)_praiseReward.Type)
                {
                    case PraiseInfoDef.Diamond:
                        context.ResourcesContexts.Add(
                            new ResourcesContext(ResourceType.Diamond, _praiseReward.Count));
                        GameApp.Instance().GetEventDispatcher().DispatchEvent(SysEventIdDef.PlayEffect,
                            context);
                        playerModule.AddPlayerResources(ResourceType.Diamond, _praiseReward.Count,
                            700, true);
                        break;
                    case PraiseInfoDef.Gold:
                        context.ResourcesContexts.Add(
                            new ResourcesContext(ResourceType.Gold, _praiseReward.Count));
                        GameApp.Instance().GetEventDispatcher().DispatchEvent(SysEventIdDef.PlayEffect,
                            context);
                        playerModule.AddPlayerResources(ResourceType.Gold, _praiseReward.Count, 700, true);
                        break;
                }
                // Clearing makes the reward single-use, so the focus handler cannot grant it a
                // second time.
                _praiseReward = null;
            }
        }


        [Event(SysEventIdDef.GameFocusChange)]
        public void OnGameFocusChange(IEvent e)
        {
            var focus = (bool)e.GetContext();
            // Regaining focus with a reward still pending grants it the same way SendReward does;
            // losing focus does nothing.
            if (_praiseReward != null && focus)
            {
                var playerModule = GetModule<PlayerModule>();
                UIPlayEffectEventContext context =
                    new UIPlayEffectEventContext(_praiseReward.RewardTransform, 0);
                switch ((PraiseInfoDef)_praiseReward.Type)
                {
                    case PraiseInfoDef.Diamond:
                        context.ResourcesContexts.Add(
                            new ResourcesContext(ResourceType.Diamond, _praiseReward.Count));
                        GameApp.Instance().GetEventDispatcher().DispatchEvent(SysEventIdDef.PlayEffect,
                            context);
                        playerModule.AddPlayerResources(ResourceType.Diamond, _praiseReward.Count,
                            700, true);
                        break;
                    case PraiseInfoDef.Gold:
                        context.ResourcesContexts.Add(
                            new ResourcesContext(ResourceType.Gold, _praiseReward.Count));
                        GameApp.Instance().GetEventDispatcher().DispatchEvent(SysEventIdDef.PlayEffect,
                            context);
                        playerModule.AddPlayerResources(ResourceType.Gold, _praiseReward.Count, 700, true);
                        break;
                }
                _praiseReward = null;
            }
        }

        public Clientproto.Praise GetPraiseData()
        {
            var data = new Clientproto.Praise
            {
                LastPraiseDay = _day,
            };
            // PraiseList holds only the ids whose State is true, which is the form
            // SetPraiseInfoByServerData reads back.
            foreach (var k in _praiseInfos)
            {
                if (k.Value.State)
                {
                    data.PraiseList.Add(k.Key);
                }
            }

            return data;
        }
    }
}
