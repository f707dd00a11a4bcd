/*
 * Groups every gift-trigger config row by its Type1 trigger type at activation and answers which
 * triggers fire for a given event value. TryMatchGiftTrigger applies one matching rule per trigger
 * type and returns the GiftTrigger objects whose Conditions1 satisfy it. ActivityModule is
 * consulted for activity-opening triggers.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Newtonsoft.Json;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;

namespace Hotfix.Game.Modules.TimeLimitGift
{
    public class GiftTriggersModule : ModuleBase
    {
        // TimeLimitGiftTrigger : config
        private readonly Dictionary<TimeLimitGiftTrigger, List<GiftTrigger>> _triggerConfigs = new Dictionary<TimeLimitGiftTrigger, List<GiftTrigger>>();

        private ActivityModule _activityModule;
        private void LoadConfigs()
        {
            // Runs from OnActivate; each row becomes one GiftTrigger appended to the list for its
            // type, in table order.
            GameApp.Instance().GetConfigReader().TraverseAllRecord<PayConf_GiftTriggers_Record>((PayConf_GiftTriggers_Record record) =>
            {
                if (!_triggerConfigs.TryGetValue((TimeLimitGiftTrigger)record.Type1, out var giftTriggers))
                {
                    giftTriggers = new List<GiftTrigger>();
                    _triggerConfigs.Add((TimeLimitGiftTrigger)record.Type1, giftTriggers);
                }
                GiftTrigger gift = new GiftTrigger(record);
                giftTriggers.Add(gift);
            });
        }
        protected override void OnActivate()
        {
            base.OnActivate();
            _activityModule = GetModule<ActivityModule>();
            // The activity module is fetched before configs load, so it is ready for OpenActType
            // matching.
            LoadConfigs();
        }

        public List<GiftTrigger> TryMatchGiftTrigger(TimeLimitGiftTrigger triggerType, int judge)
        {
            // A new list is returned on each call; it is empty when no row has this type or when
            // the type has no rule below.
            List<GiftTrigger> giftTriggers = new List<GiftTrigger>();
            if (!_triggerConfigs.TryGetValue(triggerType, out var configList))
            {
                return giftTriggers;
            }

            switch (triggerType)
            {
                case TimeLimitGiftTrigger.LevelTrigger:
                case TimeLimitGiftTrigger.MergeTrigger:
                case TimeLimitGiftTrigger.AreaTrigger:
                case TimeLimitGiftTrigger.BuildTrigger:
                case TimeLimitGiftTrigger.FinishMainTask:
                    foreach (var giftTrigger in configList)
                    {
                        // Exact match: the value must be one of those listed, e.g. conditions [5,
                        // 10] fire for 10 but not for 7.
                        if (giftTrigger.Conditions1.Contains(judge))
                        {
                            giftTriggers.Add(giftTrigger);
                        }
                    }
                    break;
                case TimeLimitGiftTrigger.PowerConsumeTrigger:
                case TimeLimitGiftTrigger.DiamondConsumeTrigger:
                case TimeLimitGiftTrigger.MoneyConsume:
                case TimeLimitGiftTrigger.PowerConsume:
                    foreach (var giftTrigger in configList)
                    {
                        // Threshold: the first condition is the minimum, e.g. [100] fires for 150
                        // or 100 but not for 50; rows with no condition never fire.
                        if(giftTrigger.Conditions1.Count > 0 && giftTrigger.Conditions1[0] <= judge)
                        {
                            giftTriggers.Add(giftTrigger);
                        }
                    }
                    break;
                case TimeLimitGiftTrigger.CompleteOrder:
                    foreach (var giftTrigger in configList)
                    {
                        // Every row of this type fires, whatever the value.
                        giftTriggers.Add(giftTrigger);
                    }
                    break;
                case TimeLimitGiftTrigger.OpenActType:
                    // Here the value is a key into the activity dictionary; if the key is absent
                    // nothing fires, otherwise rows listing that activity's ActType fire.
                    if (_activityModule.ActDic.TryGetValue(judge, out var obj))
                    {
                        foreach (var giftTrigger in configList)
                        {
                            if(giftTrigger.Conditions1.Contains((int)obj.ActType))
                            {
                                giftTriggers.Add(giftTrigger);
                            }
                        }
                    }

                    break;
            }

            return giftTriggers;
        }
    }
}
