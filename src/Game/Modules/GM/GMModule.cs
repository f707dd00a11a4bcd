/*
 * Dispatches debug commands typed as text. The constructor maps short command words to handler
 * methods in the other part of this class. ExecCommand splits a line of input, looks up the first
 * word and hands the handler the whole word array, so arguments start at index 1. Handlers report
 * through the shared _message field, which GetMessage returns afterwards, and through the
 * NeedToClose flag. CustomCmdButtons supplies fixed button actions, two of which reuse MergeGoods,
 * and a constant help text lists the commands.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.GM;
using Hotfix.Game.UI.GM;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Game.Network;
using Hotfix.Game.Modules.Plot;

namespace Hotfix.Game.Modules.GM
{
    public partial class GMModule : Hotfix.Engine.Module.ModuleBase
    {
        #region Constant
        private const string InputError = "Input error";
        private const string CommandError = "Command error";
        private const string ParameterCountError = "Parameter count error";
        private const string ParameterContentError = "Parameter content error";
        #endregion Constant
        
        #region Construct
        public GMModule()
        {
            // Keys use the default case-sensitive comparer, so 'SSL' is not found; a new command
            // needs an entry here and a line in HelpMessage, which is not generated from this
            // table.
            _commands = new Dictionary<string, Func<string, string[], bool>>()
            {
                { "ssl", SetSceneLevel },
                { "ssk", SetSceneKey },
                { "am", SetMaterialAddKey },
                { "aexp", AddSceneExp },
                { "adr", AddResource },
                { "dm", SetMaterialSubKey },
                { "ag", AddGoodsById },
                { "tar", TestRandomAlgorithm },
                { "tbr", TestRandomBetween },
                { "adp", AddPower },
                { "adm", AddMaterial },
                { "ads", AddSpirit },
                { "pch", Purchase },
                { "hpl", SetHeroPropertyCountLevel },
                { "tnp", TestNewRecipes},
                { "rpl", RunPlot },
                { "rg", RunGuideGroup },
                { "sst", SetSeverTime },
                { "gst", GetServerTime },
                { "rst", ResetServerTime },
                { "aom", AddOneMinute },
                { "aoh", AddOneHour },
                { "aod", AddOneDay },
                { "rgs", RemoveGoods },
                { "sup", SubPower },
                { "ada", AddActivityProgress },
                { "cmk", CreateMysteryKey },
                { "rad", ResetAdvertising},
                { "sui", SetMainUiState },
                { "mg", MergeGoods },
            };
        }
        #endregion Construct

        #region Interface
        public string GetMessage()
        {
            return _message;
        }

        public string GetHelpMessage()
        {
            return HelpMessage;
        }

        public bool ExecCommand(string input)
        {
            // Empty entries are dropped, so repeated spaces between arguments are ignored and a
            // blank line yields no parts.
            var parts = input.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 1)
            {
                _message = InputError;
                return false;
            }

            var cmd = parts[0];
            if (!_commands.TryGetValue(cmd, out var func))
            {
                _message = CommandError;
                return false;
            }

            // Reached only if a table entry holds null.
            if (func == null)
            {
                _message = CommandError;
                return false;
            }

            // Reset before each command so a flag set by an earlier command never carries over.
            NeedToClose = false;
            return func.Invoke(cmd, parts);
        }
        #endregion Interface

        #region Tools
        /// <summary>
        /// Index 0 is the command word, so index 1 is the first argument; for 'ag 5', asking for
        /// index 2 sets ParameterCountError. int.TryParse here uses the current culture and integer
        /// style, so '5.0' fails, although handlers that parse with NumberStyles.Float accept it.
        /// </summary>
        private bool TryParseInt(int index, out int val, params string[] args)
        {
            val = 0;
            if (args.Length < index + 1)
            {
                _message = ParameterCountError;
                return false;
            }

            if (!int.TryParse(args[index], out val))
            {
                _message = ParameterContentError;
                return false;
            }
            return true;
        }
        private bool TryParseString(int index, out string val, params string[] args)
        {
            val = null;
            if (args.Length < index + 1)
            {
                _message = ParameterCountError;
                return false;
            }

            val = args[index];
            return true;
        }
        #endregion Tools

        #region Fields
        /// <summary>
        /// Expression-bodied, so each read builds a new dictionary with new delegates; keys order
        /// the buttons, and each value pairs a label with an action.
        /// </summary>
        public Dictionary<int, (string name, Func<UniTask> action)> CustomCmdButtons => new Dictionary<int, (string name, Func<UniTask> action)>()
        {
            {
                0, ("支付调试", async () => { await this.CreateTopView<UI.GM.IAPDebugWindow>(GetDestroyToken(), true); })
            },
            {
                1, ("播放剧情", async () => { await RunAllPlots(); })
            },
            {
                2,
                ("显示调试信息", async () =>
                {
                    // Only one debug panel is kept: opening again while _debugInfoPanel is set
                    // does nothing, and closing recycles it and clears the field so it can be
                    // reopened.
                    if (_debugInfoPanel != null) return;
                    _debugInfoPanel = await View.CreateTopView<DebugInfoPanel>(GetDestroyToken());
                })
            },
            {
                3,
                ("关闭调试信息", async () =>
                {
                    _debugInfoPanel?.Recycle();
                    _debugInfoPanel = null;
                    await UniTask.CompletedTask;
                })
            },
            {
                4,
                ("mg 3", ()=>{
                    // Calls the handler directly with a fixed argument array, bypassing
                    // ExecCommand, so NeedToClose is not reset and the result is dropped.
                    MergeGoods("mg", new string[] { "mg", "3" });
                    return UniTask.CompletedTask;
                })
            },
            {
                5,
                ("mg 5", ()=>{
                    MergeGoods("mg", new string[] { "mg", "5" });
                    return UniTask.CompletedTask;
                })
            }
        };


        #endregion Fields

        readonly Dictionary<string, Func<string, string[], bool>> _commands;
        /// <summary>
        /// Holds the text of the most recent command result; each handler that reports overwrites
        /// it.
        /// </summary>
        private string _message;
        private IView _debugInfoPanel;
        public bool NeedToClose;
        #region Const
        const string HelpMessage = @"
ssl [int] 设置场景等级
ssk [int] 设置魔法棒数量
aexp [int] 添加当前场景经验
adr [int] [int] 添加资源[资源类型: 1钻石,2金币,7体力,9魔法棒][数值]
am [int] [int] 添加指定数量材料
dm [int] [int] 删除指定数量材料
ag [int] [int] 添加物品[ID][个数]
tar [int] 测试随机数算法
tbr [int] [int] [int] 测试随机数算法生成两个数之间的随机数
adp [int] 添加体力
aam [int] [int] 添加材料
ads 添加一组小精灵
pch [int][int] 购买测试[商品类型][礼包ID]
hpl [int][int] 设置总属性等级[属性ID][等级]
tnp 测试解锁新食谱
rpl [int][int] 运行剧情[剧情ID][起始节点ID(默认1)]
rg [int] 运行引导
sst 2020/5/12 12:50:20 设置游戏时间
gst 查看游戏时间
rst 重置服务器时间
aom [int] 增加N分钟
aoh [int] 增加N小时
aod [int] 增加N天
rgs [int] [int]... 清除特定Id的物品 
sup [int] 设置体力
ada [int] [int] 添加[活动ID][+/-活动值]
cmk [int] 创建用于解锁副岛公共区域的羽毛[数量]
rad 重置可观看广告次数
sui [int] [true/false] 设置[UI位置][显示/隐藏]
    1----顶部UI（等级、钻石、金币...）
    2----左UI（任务、每日目标、活动）
    3----右UI（礼包、市场、移除...）
    4----所有UI
mg [3/5] 一键合成场景内的物品（3合1 或 5合2）
";
  #endregion Const
    }
}
