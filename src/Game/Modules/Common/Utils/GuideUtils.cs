/*
 * Looks up guide and hint configuration records by key and parses the grid-coordinate strings
 * stored in guide steps and groups. Each lookup goes through the shared config reader and returns
 * null when nothing matches; only GetGuideStep also logs an error in that case. The two grid
 * parsers read strings shaped like "x_y|x_y" into Vector2Int lists and return an empty list for a
 * missing record. The step parser logs each bad entry, while the group parser skips bad entries
 * without a log.
 */
using System.Collections.Generic;
using Game;
using Game.Constant;
using Game.Core.Configs;
using UnityEngine;
using vFrame.Core.Singletons;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Modules.Common.Utils
{
    public static class GuideUtils
    {
        /// <summary>
        /// Set once when the class is first used, so the GameApp config reader must exist before
        /// any guide lookup runs.
        /// </summary>
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();


        /// <summary>
        /// 根据组ID和步骤ID获取引导步骤配置记录
        /// </summary>
        /// <param name="groupId">引导组ID</param>
        /// <param name="stepId">引导步骤ID</param>
        /// <returns>引导步骤配置记录，如果不存在返回null</returns>
        public static XlsxConvert.Auto.GuideConf.GuideConf_GuideStep_Record GetGuideStep(
            int groupId, int stepId)
        {
            // The step is keyed on the pair GroupId and StepId, and both must match.
            if (Reader.TryGetRecord<XlsxConvert.Auto.GuideConf.GuideConf_GuideStep_Record>("GroupId", groupId , "StepId",
                    stepId, out var record))
            {
                return record;
            }

            // A missing step is logged under the View tag before null is returned, so callers
            // still need their own null check.
            Logger.Error(LogTagDef.View, "GuideStep Not Config,GroupId:{0},StepId:{1}", groupId, stepId);
            return null;
        }

        /// <summary>
        /// 获取指定组ID下的所有引导步骤配置
        /// </summary>
        /// <param name="groupId">引导组ID</param>
        /// <returns>引导步骤配置列表</returns>
        public static List<XlsxConvert.Auto.GuideConf.GuideConf_GuideStep_Record> GetAllGuideStep(int groupId)
        {
            var dict = new List<XlsxConvert.Auto.GuideConf.GuideConf_GuideStep_Record>();
            // Gathers only the steps of this group, in the reader's traversal order; nothing here
            // sorts them by StepId.
            Reader.TraverseRecords<XlsxConvert.Auto.GuideConf.GuideConf_GuideStep_Record>("GroupId", groupId, (s) =>
            {
                dict.Add(s);
            });
            return dict;
        }

        /// <summary>
        /// 获取所有引导组配置
        /// </summary>
        /// <returns>引导组配置列表</returns>
        public static List<XlsxConvert.Auto.GuideConf.GuideConf_GuideGroup_Record> GetAllGroup()
        {
            var groups = new List<XlsxConvert.Auto.GuideConf.GuideConf_GuideGroup_Record>();
            // Walks the whole group table and adds one entry for each configured group.
            Reader.TraverseAllRecord<XlsxConvert.Auto.GuideConf.GuideConf_GuideGroup_Record>((s) =>
            {
                groups.Add(s);
            });
            return groups;
        }

        /// <summary>
        /// 根据组ID获取引导组配置
        /// </summary>
        /// <param name="groupId">引导组ID</param>
        /// <returns>引导组配置记录，如果不存在返回null</returns>
        public static XlsxConvert.Auto.GuideConf.GuideConf_GuideGroup_Record GetGuideGroup(int groupId)
        {
            if (Reader.TryGetRecord<XlsxConvert.Auto.GuideConf.GuideConf_GuideGroup_Record>("GroupId", groupId, out var record))
            {
                return record;
            }

            return null;
        }
        
        /// <summary>
        /// 获取指定动作ID的引导配置
        /// </summary>
        /// <param name="actionId">动作ID</param>
        /// <returns>引导配置记录，如果不存在返回null</returns>
        public static XlsxConvert.Auto.GuideConf.GuideConf_GuideOther_Record GetGuideActionRecord(int actionId)
        {
            // The key is Id, not GroupId. A miss returns null without logging.
            if (Reader.TryGetRecord<XlsxConvert.Auto.GuideConf.GuideConf_GuideOther_Record>("Id",
                    actionId, out var record))
            {
                return record;
            }

            return null;
        }

        /// <summary>
        /// 获取所有引导动作配置
        /// </summary>
        /// <returns>引导动作配置列表</returns>
        public static List<XlsxConvert.Auto.GuideConf.GuideConf_GuideOther_Record> GetGuideActionRecords()
        {
            var records = new List<XlsxConvert.Auto.GuideConf.GuideConf_GuideOther_Record>();
            // Visits the whole action table with no filter.
            Reader.TraverseAllRecord<XlsxConvert.Auto.GuideConf.GuideConf_GuideOther_Record>((s) =>
            {
                records.Add(s);
            });
            return records;
        }

        /// <summary>
        /// 获取特定ID的提示配置
        /// </summary>
        /// <param name="id">提示ID</param>
        /// <returns>提示配置记录</returns>
        public static XlsxConvert.Auto.HintConf.HintConf_Hint_Record GetHintConf(int id)
        {
            // Looked up by Id. An unknown hint returns null without any log.
            if (Reader.TryGetRecord<XlsxConvert.Auto.HintConf.HintConf_Hint_Record>("Id",
                    id, out var record))
            {
                return record;
            }

            return null;
        }
        
        /// <summary>
        /// 解析引导步骤中切换商品层的网格坐标
        /// </summary>
        /// <param name="guideStepRecord">引导步骤配置记录</param>
        /// <returns>切换商品层的网格坐标列表</returns>
        public static List<Vector2Int> ParseChangeGoodsLayerGrid(XlsxConvert.Auto.GuideConf.GuideConf_GuideStep_Record guideStepRecord)
        {
            if (guideStepRecord == null)
                return new List<Vector2Int>();
            var grids = new List<Vector2Int>();
            // Example: "2_3|4_5" gives (2,3) and (4,5). Fields after the second, as in "2_3_9",
            // are ignored.
            foreach (var grid in guideStepRecord.ChangeLayerGrid.Split('|'))
            {
                var gridSplit = grid.Split('_');
                // The order of checks matters: the length test runs before gridSplit[1] is read,
                // so an entry such as "7" cannot index past the array.
                if(gridSplit.Length < 2 || !int.TryParse(gridSplit[0] , out var x) || !int.TryParse(gridSplit[1] , out var y))
                {
                    Logger.Error(LogTagDef.View , "GuideStep Not Config,GroupId:{0},StepId:{1}" , guideStepRecord.GroupId , guideStepRecord.StepId);
                    // A bad entry is skipped and the rest are still parsed. The log names the
                    // group and step so the config row can be found.
                    continue;
                }
                var pos = new Vector2Int(x, y);
                grids.Add(pos);
            }

            return grids;
        }

        /// <summary>
        /// 解析引导组中隐藏商品视图的网格坐标
        /// </summary>
        /// <param name="groupId">引导组ID</param>
        /// <returns>隐藏商品视图的网格坐标列表</returns>   
        public static List<Vector2Int> ParseHideGoodsViewGrids(int groupId)
        {
            // Goes through GetGuideGroup, so an unknown group id returns an empty list and writes
            // no log.
            var guideGroup = GetGuideGroup(groupId);
            if (guideGroup == null)
                return new List<Vector2Int>();
            var grids = guideGroup.HideGoodsViewGrid.Split('|');
            var pos = new List<Vector2Int>();
            foreach (var grid in grids)
            {
                var gridSplit = grid.Split('_');
                if(gridSplit.Length < 2 || !int.TryParse(gridSplit[0] , out var x) || !int.TryParse(gridSplit[1] , out var y))
                {
                    // Unlike the step parser, a malformed entry is dropped with no log. An empty
                    // string therefore gives an empty list.
                    continue;
                }
                var p = new Vector2Int(x, y);
                pos.Add(p);
            }
            return pos;
        }
    }
}
