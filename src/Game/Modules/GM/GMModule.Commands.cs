/*
 * Implements the handlers behind the text debug commands. Each handler takes the command word and
 * the whole split input, and reads its arguments from index 1 onward, through TryParseInt or
 * direct parsing. It then changes game state through other modules or raises an event on the app
 * dispatcher. Most handlers report by writing _message and returning a bool, which ExecCommand
 * passes back to its caller. Handlers that change time set or reset an offset on the network
 * manager relative to the real server stamp. A few handlers start async work with Forget and
 * return before it finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Clientproto;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using global::Game;
using global::Game.Common;
using global::Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.GM;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.UI.GM;
using vFrame.Core.Loggers;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Key;
using Hotfix.Game.Modules.Scene;

namespace Hotfix.Game.Modules.GM
{
    public partial class GMModule
    {
        #region GMCMD

        /// <summary>
        /// 设置等级
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool SetSceneLevel(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var level, args))
                return false;
            // A level above the scene maximum is clamped down, while smaller or negative values
            // are stored as given; for example, with a maximum of 8, 'ssl 12' stores 8.
            var sceneModule = this.GetModule<SceneModule>();
            var oldLevel = sceneModule.CurrentLevel;
            var sceneId = sceneModule.CurrentScene.SceneId;
            var max = LevelUtils.GetLevelMax(sceneId);
            level = Math.Min(level, max);
            // The level is kept in integer property 102 of the current scene; oldLevel was read
            // before this write so the reward range below can be computed.
            sceneModule.CurrentScene.SetIntProperty(102, level);
            // Rewards are granted only when the level rises; going from 3 to 8 asks LevelUtils for
            // the rewards between those levels, while lowering the level grants nothing.
            if (level > oldLevel)
            {
                var rewards = LevelUtils.GetUpgradeReward(sceneId, level, oldLevel);
                if (rewards.Count > 0)
                {
                    var playerModule = this.GetModule<Player.PlayerModule>();
                    foreach (var reward in rewards)
                    {
                        // Only Diamond and Gold go to the player module and Power to the scene;
                        // any other reward type in the result is skipped.
                        switch (reward.Key)
                        {
                            case ResourceType.Diamond:
                            case ResourceType.Gold:
                                playerModule.AddPlayerResources(reward.Key, reward.Value, 0, false);
                                break;
                            case ResourceType.Power:
                                sceneModule.AddSceneResources(reward.Key, reward.Value, 0, null, false);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // The change event is raised whether or not the level went up, with a (sceneId, new
            // level, old level) tuple as payload.
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SceneLevelChange, (sceneId, level, oldLevel));

            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 设置场景魔法棒数量
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool SetSceneKey(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var key, args))
                return false;
            // Overwrites integer property 107 with the given count rather than adding to it, then
            // raises SceneKeyChange with no payload.
            this.GetModule<SceneModule>().CurrentScene.SetIntProperty(107, key);

            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SceneKeyChange);
            _message = cmd + " OK";
            return true;
        }

        private bool SetMaterialAddKey(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var index, args))
                return false;
            if (!TryParseInt(2, out var id, args))
                return false;

            // Nothing is added here directly; the index and id are wrapped in a MaterialObj and
            // sent as a MaterialAdd event, so the effect depends entirely on its listeners.
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.MaterialAdd, new MaterialObj(index, id));
            _message = cmd + " OK";
            return true;
        }

        private bool SetMaterialSubKey(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var index, args))
                return false;
            if (!TryParseInt(2, out var id, args))
                return false;

            // Mirror of SetMaterialAddKey that raises MaterialSub with the same two arguments.
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.MaterialSub, new MaterialObj(index, id));
            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 增加当前场景经验
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool AddSceneExp(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var exp, args))
                return false;
            // Experience goes through the five-argument AddSceneResources overload as its first
            // value, with zeros for the rest.
            this.GetModule<SceneModule>().AddSceneResources(exp, 0, 0, 0, 0);
            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 指定类型添加游戏资源
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool AddResource(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var type, args))
                return false;
            if (!TryParseInt(2, out var value, args))
                return false;
            bool enable = true;
            // The raw integer is cast to ResourceType without a range check; values outside the
            // listed cases fall to default and only produce the unsupported-type message.
            switch ((ResourceType) type)
            {
                case ResourceType.Diamond:
                case ResourceType.Gold:
                    // Diamond and Gold belong to the player module, while Power, Key and the three
                    // ticket types are scene resources; both calls pass true as the last flag,
                    // unlike the reward path in SetSceneLevel.
                    this.GetModule<Player.PlayerModule>().AddPlayerResources((ResourceType) type, value, 0, true);
                    break;
                case ResourceType.Power:
                case ResourceType.Key:
                case ResourceType.TicketLow:
                case ResourceType.TicketMiddle:
                case ResourceType.TicketHigh:
                    this.GetModule<SceneModule>().AddSceneResources((ResourceType) type, value, 0, null, true);
                    break;
                default:
                    enable = false;
                    break;
            }

            if (!enable)
            {
                _message = $"不支持的资源类型: {type}";
            }
            else
            {
                _message = cmd + " OK";
            }
            return false;
        }

        private bool AddGoodsById(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var goodsId, args))
                return false;
            if (!TryParseInt(2, out var count, args))
                return false;
            var goodsModule = this.GetModule<GoodsModule>();
            // The size is read from the goods config once; each loop pass then searches for a free
            // spot of that size and places a single item there.
            var size = goodsId.GetGoodsConfig().Size;
            bool noSpace = true;
            for (int i = 0; i < count; i++)
            {
                // On the first failed search the loop stops, but items already placed stay; with
                // room for three, 'ag 10 5' places three and returns false. A count of zero or
                // less places nothing and succeeds.
                if (goodsModule.FindEmptySpace(size, out var pos))
                {
                    goodsModule.AddSingleGoods(goodsId, pos, true, 0, false);
                }
                else
                {
                    noSpace = false;
                    break;
                }
            }

            // noSpace stays true only when every requested item found room.
            if (noSpace)
            {
                _message = cmd + " OK";
            }
            else
            {
                _message = "Failed: Not enough space!";
            }

            return noSpace;
        }

        /// <summary>
        /// 随机算法测试
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool TestRandomAlgorithm(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var count, args))
                return false;
            // The int is cast to ulong, so a negative count becomes a very large value; for
            // example, -1 becomes ulong.MaxValue.
            RandomUtils.TestRandom((ulong) count);
            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// range之间随机数测试
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool TestRandomBetween(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var count, args))
                return false;
            if (!TryParseInt(2, out var min, args))
                return false;
            if (!TryParseInt(3, out var max, args))
                return false;
            // Arguments are read in the order count, min, max; min and max are passed on without
            // any check here.
            RandomUtils.TestRandomBetween((ulong) count, min, max);
            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 添加体力
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool AddPower(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var power, args))
                return false;
            // Same scene call as the Power branch of AddResource, with the flag also set to true.
            this.GetModule<SceneModule>().AddSceneResources(ResourceType.Power, power, 0, null, true);
            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 添加体力
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool SubPower(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var power, args))
                return false;
            // The amount is passed to SubtractionResources as parsed, with no sign or lower-bound
            // check here.
            this.GetModule<SceneModule>().SubtractionResources(ResourceType.Power, power);
            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 添加材料
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool AddMaterial(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var id, args))
                return false;
            if (!TryParseInt(2, out var count, args))
                return false;
            // Unlike am and dm, which only raise events, this calls MaterialModule.AddMaterial
            // directly with id and count.
            this.GetModule<Material.MaterialModule>().AddMaterial(id, count);
            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 添加一组小精灵
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool AddSpirit(string cmd, params string[] args)
        {
            // The spirit list is fetched from NewSpiritModule and handed to AppearSpirit
            // listeners; this command reads no arguments.
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(
                EventIdDef.AppearSpirit, this.GetModule<Spirit.NewSpiritModule>().GetSpirits());
            _message = cmd + " OK";
            return true;
        }

        private bool Purchase(string cmd, params string[] args)
        {
            //参数检查
            if (!TryParseInt(1, out var type, args))
                return false;
            if (!TryParseInt(2, out var id, args))
                return false;

            // The purchase runs asynchronously and is detached with Forget, so the command returns
            // true with 'Purchasing..' before the purchase has any outcome; the first argument is
            // cast to EmShopType unchecked.
            this.GetModule<Pay.PayModule>().Purchase((EmShopType)type, id, Pay.Shipping.ShippingExtraData.Default).Forget();
            _message = "Purchasing..";
            return true;
        }

        private bool SetHeroPropertyCountLevel(string cmd, params string[] args)
        {
            // Enum.TryParse accepts either a case-sensitive member name or a numeric string for
            // the property type.
            if (!Enum.TryParse(args[1], out NpcPropertyType type))
                return false;
            if (!TryParseInt(2, out var count, args))
                return false;
            // The hero module's result decides both the message and the return value.
            var ret = this.GetModule<Npc.HeroModule>().GMSetPropertyCount(type, count);

            _message = ret ? "Success" : "Fail";
            return ret;
        }

        /// <summary>
        /// 测试解锁食谱功能，依次传入前置食谱 前置食谱的格子升级次数 待解锁食谱 
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool TestNewRecipes(string cmd, params string[] args)
        {
            // The three values are sent as a three-item List<int> in argument order, and nothing
            // here checks that the ids exist.
            if (!TryParseInt(1, out var recipeId, args)) return false ;
            
            if (!TryParseInt(2, out var lv, args)) return false ;
            
            if (!TryParseInt(3, out var unlockRecipeId, args)) return false ;
            
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.RecipeUnLocked,new List<int>{recipeId,lv,unlockRecipeId});
            _message = "Success";
            return true;
        }
        
        /// <summary>
        /// 运行剧情
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool RunPlot(string cmd, params string[] args)
        {
            if (!TryParseInt(1, out var plotId, args)) return false;
            // An absent or non-numeric node id falls back to 1; in that case TryParseInt has
            // already written an error to _message, which the Success line below overwrites.
            if (!TryParseInt(2, out var nodeId, args)) nodeId = 1;
            this.GetModule<Plot.PlotModule>().EnterPlot(plotId, nodeId);
            _message = "Success";
            // ExecCommand resets NeedToClose before every command, so only a command that sets it,
            // like this one, leaves it true afterwards.
            NeedToClose = true;
            return true;
        }

        public bool RunGuideGroup(string cmd, params string[] args)
        {
            if (!TryParseInt(1, out var groupId, args)) return false;
            // The guide group is started and detached with Forget, and this command writes no
            // _message of its own.
            this.GetModule<Guide.GuideModule>().RunGuidGroup(groupId).Forget();
            return true;
        }

        /// <summary>
        /// Gathers every PlotId from the plot config records into a set, so each plot runs once
        /// even if several records share it, then plays them one after another with plot debug mode
        /// on.
        /// </summary>
        private async UniTask RunAllPlots()
        {
            var plots = new HashSet<int>();
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader()
                .TraverseAllRecord<XlsxConvert.Auto.PlotConf.PlotConf_Plot_Record>(v => { plots.Add(v.PlotId); });
            this.GetModule<Plot.PlotModule>().SetDebugEnable(true);
            foreach (var plotId in plots)
            {
                // Each plot waits 500 ms first, and the next one starts only after EnterPlotAsync
                // completes; the delay is tied to the module's destroy token.
                await UniTask.Delay(500, cancellationToken: GetDestroyToken());
                await this.GetModule<Plot.PlotModule>().EnterPlotAsync(plotId, 1);
            }

            this.GetModule<Plot.PlotModule>().SetDebugEnable(false);
        }

        private bool ResetServerTime(string cmd, params string[] args)
        {
            // Clears the offset that sst, aom, aoh and aod set through SetStampOffset.
            Singleton<HotfixApp>.Instance().GetNetworkManager().ResetStampOffset();

            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// The new time is built on the current game stamp, but the stored offset is measured
        /// against the real stamp, so repeated calls add up; if the game stamp reads 4600 and the
        /// real stamp reads 1000, 'aoh 1' gives newStamp 8200 and offset 7200.
        /// </summary>
        private bool AddSeconds(long seconds)
        {
            var net = Singleton<HotfixApp>.Instance().GetNetworkManager();
            var newStamp = net.GetGameServerStamp();
            newStamp += seconds;
            var date = newStamp.TimeStampToDateTime();
            _message = $"Local: {date}";

            var oldStamp = net.GetRealGameServerStamp();
            net.SetStampOffset(newStamp - oldStamp);
            
            Logger.Warning(LogTagDef.View, "Set server time oldStamp:{0} newStamp:{1} dateTime:{2}", oldStamp, newStamp, date);

            // Rebuilt from the network manager after the offset change, replacing the Local text
            // set above.
            _message = $"NewTime {net.GetGameServerDateTime()} UpdateTime {net.GetGameServerUpdateDateTime()}";

            Logger.Warning(LogTagDef.View, "UTC:{0} LocalDateTime:{1}", date.ToUniversalTime(), date);
            return true;
        }
        private bool AddOneMinute(string cmd, params string[] args)
        {
            if (!TryParseInt(1, out var minutes, args)) return false;
            // Negative counts shift game time backward.
            return AddSeconds(60 * minutes);
        }
        private bool AddOneHour(string cmd, params string[] args)
        {
            if (!TryParseInt(1, out var hours, args)) return false;
            return AddSeconds(60 * 60 * hours);
        }
        private bool AddOneDay(string cmd, params string[] args)
        {
            if (!TryParseInt(1, out var days, args)) return false;
            // The multiplication is done in int before widening to long, so the day count stays
            // exact only up to 24855 days; larger values wrap.
            return AddSeconds(60 * 60 * 24 * days);
        }

        private bool GetServerTime(string cmd, params string[] args)
        {
            var net = Singleton<HotfixApp>.Instance().GetNetworkManager();
            
            // Only reads the current game stamp and converts it for display; nothing is changed.
            var date = net.GetGameServerStamp().TimeStampToDateTime();
            _message = $"Local: {date}";
            Logger.Warning(LogTagDef.View, "UTC:{0} LocalDateTime:{1}", date.ToUniversalTime(), date);
            return true;
        }


        /// <summary>
        /// ParseExact tries these patterns with invariant culture, so 'tt' matches only AM or PM;
        /// for example, '2020/5/12 12:50:20' fails the two-digit MM pattern and matches the fourth
        /// one.
        /// </summary>
        private readonly string[] _dateTimeFormats = {
            "yyyy/M/d tt hh:mm:ss",   // e.g. 2007/1/30 PM 1:13:05
            "yyyy/MM/dd tt hh:mm:ss", // e.g. 2007/01/30 PM 01:13:05
            "yyyy/MM/dd HH:mm:ss",    // e.g. 2007/01/30 13:13:05
            "yyyy/M/d HH:mm:ss",      // e.g. 2007/1/30 13:13:05
            "yyyy/M/d",               // e.g. 2007/1/30
            "yyyy/MM/dd"              // e.g. 2007/01/30
        };
        
        private bool SetSeverTime(string cmd, params string[] args)
        {
            var dateStr = string.Empty;
            // The date and time arrive as separate arguments because ExecCommand splits on spaces,
            // so they are joined back with spaces; the trailing space is tolerated by
            // AllowWhiteSpaces.
            for (int i = 1; i < args.Length; i++)
            {
                dateStr += args[i];
                dateStr += " ";
            }

            // Any parse failure, including an empty argument list, is caught and reported only
            // through _message; the method returns true either way.
            try
            {
                var date = DateTime.ParseExact(dateStr, _dateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
                var net = Singleton<HotfixApp>.Instance().GetNetworkManager();
                
                var oldStamp = net.GetRealGameServerStamp();
                var newStamp = date.DateTimeToTimeStamp();
                    
                // Unlike AddSeconds, the target here is absolute, so this replaces any earlier
                // offset instead of adding to it.
                net.SetStampOffset(newStamp - oldStamp);

                Logger.Warning(LogTagDef.View, "Set server time oldStamp:{0} newStamp:{1} dateTime:{2} date:{3}", oldStamp, newStamp, date, dateStr);

                _message = $"NewTime {net.GetGameServerDateTime()} UpdateTime {net.GetGameServerUpdateDateTime()}";
            }
            catch (Exception e)
            {
                _message = "Error time format " + dateStr + ", message:" + e.Message;
            }
                
            return true;
        }      
        private bool RemoveGoods(string cmd, string[] args)
        {
            List<int> typeIdList = new List<int>();
            for (int i = 1; i < args.Length; i++)
            {
                // Each id goes through float.Parse with invariant culture and is truncated, so
                // '12.9' becomes 12; text that is not a number throws FormatException out of this
                // method.
                var typeId = (int) float.Parse(args[i], CultureInfo.InvariantCulture);
                typeIdList.Add(typeId);
            }

            if (typeIdList.Count <= 0)
            {
                _message = "No goods to remove";
                return false;
            }

            // All collected ids go to GoodsModule in one call, taken from the module manager
            // rather than through GetModule.
            Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<GoodsModule>().RemoveGoods(typeIdList);
            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 强制修改活动进度
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool AddActivityProgress(string cmd, string[] args)
        {
            // Requires exactly 'ada id progress'. Because of NumberStyles.Float, both numbers
            // accept a sign and a zero fraction such as '5.0', while '5.5' fails.
            if (args.Length != 3)
            {
                _message = "Invalid params length";
                return false;
            }

            if (!int.TryParse(args[1], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out var id))
            {
                _message = "Invalid ActivityId";
                return false;
            }

            if (!int.TryParse(args[2], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out var progress))
            {
                _message = "Invalid add or sub progress";
                return false;
            }

            var module = this.GetModule<ActivityModule>();
            // The activity must exist in ActDic, and its type must pass HasValidActivity with
            // false as the second argument, before any progress is applied.
            if (!module.ActDic.TryGetValue(id, out var activityObj) ||
                !module.HasValidActivity(activityObj.ActType, false))
            {
                _message = "Activity invalid or not opened";
                return false;
            }
            
            // progress is passed through as parsed, including negative values.
            module.AddActivity(activityObj, progress);

            _message = cmd + " OK";
            return true;
        }

        /// <summary>
        /// 生成魔法棒到屏幕中心
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool CreateMysteryKey(string cmd, string[] args)
        {
            // Works only while the current scene id is 2.
            if (this.GetModule<SceneModule>().CurrentSceneId != 2)
            {
                _message = "Invalid Scene";
                return false;
            }

            if (args.Length > 2)
            {
                _message = "Invalid params length";
                return false;
            }

            // An absent or unparseable count defaults to 1; zero or negative counts make the loop
            // below create nothing.
            int num = args.Length == 2
                ? (int.TryParse(args[1], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture,
                    out var count)
                    ? count
                    : 1)
                : 1;

            var manager = this.GetModule<KeyModule>();
            // The position is computed once, so all keys are created at the same screen-centre
            // point.
            var pos = UIDef.UILevel.GetLocalPositionByScreenCenter("Object");

            for (int i = 0; i < num; i++)
            {
                manager.CreateKey(pos);
            }


            _message = cmd + " OK";
            return true;
        }

        private bool ResetAdvertising(string cmd, string[] args)
        {
            // Stores 0 under the per-UID player preference 'AdRecordDay' and saves it immediately.
            PlayerPrefsUtils.SetInt(this.GetModule<Player.PlayerModule>().UID, "AdRecordDay", 0);
            PlayerPrefsUtils.Save();
            _message = cmd + " OK";
            return true;
        }

        private bool SetMainUiState(string cmd, string[] args)
        {
            if (args == null || args.Length != 3)
            {
                _message = "Invalid params length";
                return false;
            }

            if (!int.TryParse(args[1], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture,
                out var uiType))
            {
                _message = "Invalid target ui";
                return false;
            }

            // A failed bool parse leaves state false, so anything other than a case-insensitive
            // 'true' sends false; for example, 'sui 2 1' dispatches (2, false).
            bool.TryParse(args[2], out var state);

            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GMSetUiState, (uiType, state));

            _message = $"{cmd} ok";
            return true;
        }

        private bool MergeGoods(string cmd, string[] args)
        {
            // The merge size defaults to 3 and keeps that value when the second argument is absent
            // or not a number; only 3 and 5 pass the switch below.
            var mergeCount = 3;
            if (args.Length >= 2)
            {
                if(int.TryParse(args[1], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    mergeCount = value;
                }
            }

            switch (mergeCount)
            {
                case 3:
                case 5:
                    break;
                default:
                    _message = $"Invalid Params";
                    return false;
            }

            var module = this.GetModule<GoodsModule>();
            var dict = new Dictionary<int, List<GoodsEntity>>();

            // Goods are grouped by integer property 201 of each entity; ids whose entity is null,
            // not interactive or not mergeable are skipped.
            var entityList = module.GetAllGoods();
            var entityManager = Singleton<HotfixApp>.Instance().GetEntityManager();
            foreach (var entityId in entityList)
            {
                var entity = entityManager.GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, entityId);
                
                if (entity == null || !entity.Interactive() || !entity.Mergeable())
                {
                    continue;
                }

                var configId = entity.GetIntProperty(201, 0);
                if (!dict.TryGetValue(configId, out var tmp))
                {
                    tmp = new List<GoodsEntity>();
                    dict.Add(configId, tmp);
                }

                tmp.Add(entity);
            }

            foreach (var goodsList in dict.Values)
            {
                // Each group is cut into consecutive slices of mergeCount, and any remainder is
                // left alone; seven matching goods with size 3 give merges of items 0-2 and 3-5,
                // leaving item 6. The first item of each slice supplies the location.
                var mergeTime = goodsList.Count / mergeCount;
                for (int i = 0; i < mergeTime; i++)
                {
                    var value = goodsList[i * mergeCount];
                    // The lists were built before any merging, so items produced by these merges
                    // are not merged again in this call.
                    module.GMMerge(value.Location, value, goodsList.GetRange(i * mergeCount, mergeCount));
                }
            }

            _message = $"Merge {mergeCount} ok";
            return true;
        }

        #endregion
    }
}
