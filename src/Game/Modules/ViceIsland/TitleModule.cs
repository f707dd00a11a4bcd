/*
 * Keeps the island title list from config, which titles the player has activated, and which title
 * is worn. Titles load in config order into a list for index access and into a dictionary for
 * lookup by number. A title counts as unlocked once it is activated, or once every theme in its
 * conditions is unlocked in ThemeModule. ActivateTitle records activation and raises
 * ViceIslandTitleStateChange, while wearing a title raises ViceIslandTitleChange. On the first
 * ViceIsland scene load the worn title and activated list come from server data, and
 * GetTitleListToServer sends the activated list back.
 */
using System.Collections.Generic;
using System.Globalization;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Scene;
using Google.Protobuf.Collections;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.ViceIsland;

namespace Hotfix.Game.Modules.ViceIsland
{
    public class TitleModule : ModuleBase
    {
        /// <summary>
        /// Joined with the worn title's TitleIcon, or with DefaultTitleIcon when no record is
        /// found.
        /// </summary>
        private const string TitleIconDirectory = "Assets/Bundles/UI/UICommon/ViceIsland/";
        private const string DefaultTitleIcon = "CopyLevel1.png";
        /// <summary>
        /// Column name used to look up the worn title's config record.
        /// </summary>
        private const string TitleNumber = "TitleNumber";
        /// <summary>
        /// Title numbers in config traversal order, which index-based lookups follow.
        /// </summary>
        private readonly List<int> _titleNumbers = new List<int>();
        private readonly Dictionary<int, TitleContext> _titleDic = new Dictionary<int, TitleContext>();
        /// <summary>
        /// Activated title numbers: replaced by server data on scene load and extended by
        /// ActivateTitle.
        /// </summary>
        private readonly List<int> _activateTitles = new List<int>();
        private ThemeModule _themeModule;
        /// <summary>
        /// 0 means no worn title, and SetWearTitle falls back to it for unknown numbers.
        /// </summary>
        private int _wearNumber;
        public int WearTitleNumber => _wearNumber;

        protected override void OnActivate()
        {
            base.OnActivate();
            // Both collections are cleared first, so a repeat activation rebuilds them instead of
            // failing on duplicate keys.
            _titleDic.Clear();
            _titleNumbers.Clear();
            _themeModule = GetModule<ThemeModule>();

            Singleton<GameApp>.Instance().GetConfigReader()
                .TraverseAllRecord<ViceIsland_TitleActivation_Record>(record =>
                {
                    _titleDic.Add(record.TitleNumber, new TitleContext(record.TitleNumber, record.TitleName,
                        record.ActivationReward,
                        record.TitleIcon, record.Explain, record.Condition1, record.Condition2, record.Condition3));
                    _titleNumbers.Add(record.TitleNumber);
                });
        }

        public int GetTitleContextCount()
        {
            return _titleNumbers.Count;
        }

        /// <summary>
        /// Returns the module's own list, so a caller's changes alter the title order here.
        /// </summary>
        public List<int> GetAllTitles()
        {
            return _titleNumbers;
        }

        /// <summary>
        /// Maps a position in config order to its context; an index at or past the count returns
        /// null.
        /// </summary>
        public TitleContext GetTitleContext(int index)
        {
            if (index >= _titleNumbers.Count)
            {
                return null;
            }

            return _titleDic[_titleNumbers[index]];
        }

        /// <summary>
        /// 称号解锁状态
        /// </summary>
        public bool IsTitleUnlocked(TitleContext titleContext)
        {
            // An activated title stays unlocked even if its theme conditions later read as locked.
            return IsTitleActivate(titleContext.Number) || IsTitleConditionUnlocked(titleContext.ConditionIds);
        }

        /// <summary>
        /// 是否条件达成
        /// </summary>
        private bool IsTitleConditionUnlocked(List<int> conditionIds)
        {
            // An empty condition list passes, and a condition naming no known theme fails.
            bool flag = true;
            foreach (int condition in conditionIds)
            {
                ThemeContext themeContext = _themeModule.GetThemeContext(condition);
                if (themeContext == null || !themeContext.IsUnlocked)
                {
                    flag = false;
                    break;
                }
            }

            return flag;
        }

        public bool IsTitleActivate(int titleNumber)
        {
            return _activateTitles.Contains(titleNumber);
        }

        /// <summary>
        /// Returns false, with no event, for a title that is already active; the title's conditions
        /// are not checked here.
        /// </summary>
        public bool ActivateTitle(TitleContext titleContext)
        {
            int titleNumber = titleContext.Number;
            if (_activateTitles.Contains(titleNumber))
            {
                return false;
            }

            _activateTitles.Add(titleNumber);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ViceIslandTitleStateChange);
            return true;
        }

        public void SetWearTitle(int titleNumber)
        {
            // A negative or unknown number clears the worn title and raises the event even when
            // nothing was worn. Passing the current number again raises nothing, and the title
            // does not need to be activated.
            if (titleNumber < 0 || !_titleDic.ContainsKey(titleNumber))
            {
                _wearNumber = 0;
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ViceIslandTitleChange);
                return;
            }

            if (titleNumber == _wearNumber)
            {
                return;
            }

            _wearNumber = titleNumber;
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ViceIslandTitleChange);
        }

        public string GetWearTitleIconPath()
        {
            if (_wearNumber <= 0)
            {
                return PathUtils.Combine(TitleIconDirectory, DefaultTitleIcon);
            }

            // A worn number with no config record falls back to the default icon, the same as 0
            // does.
            bool found = Singleton<GameApp>.Instance().GetConfigReader()
                .TryGetRecord(TitleNumber, _wearNumber, out ViceIsland_TitleActivation_Record record);
            return PathUtils.Combine(TitleIconDirectory, found ? record.TitleIcon : DefaultTitleIcon);
        }

        /// <summary>
        /// 是否显示角标
        /// </summary>
        /// <param name="titleNumber"></param>
        /// <returns>0-不显示，1-显示</returns>
        public int CanShowBadge(int titleNumber)
        {
            // Returns 1 only for a configured title that is not yet activated but whose themes are
            // all unlocked, that is, one ready to activate. Activated or unknown titles give 0.
            if (_activateTitles.Contains(titleNumber) || !_titleDic.TryGetValue(titleNumber, out TitleContext context))
            {
                return 0;
            }

            // 是否条件达成
            if (!IsTitleConditionUnlocked(context.ConditionIds))
            {
                return 0;
            }

            // 条件达成直接显示角标
            return 1;
        }

        /// <summary>
        /// Sums currency amounts and gathers goods ids across all entries. For ["2_100_0",
        /// "3_2_55", "2_50_0"] it returns [55, 55] with gold 150, while entries of an unknown type
        /// add nothing.
        /// </summary>
        public List<int> ParseReward(string[] rewards, out int diamond, out int gold, out int power)
        {
            gold = 0;
            power = 0;
            diamond = 0;
            List<int> goodsList = new List<int>();
            foreach (string reward in rewards)
            {
                List<int> idList = ParseReward(reward, out ResourceType resourceType, out int num);
                // A non-null list marks a goods entry, even when it is empty because the count is
                // 0, so that entry never reaches the currency switch.
                if (idList != null)
                {
                    if (idList.Count > 0)
                    {
                        goodsList.AddRange(idList);
                    }

                    continue;
                }

                switch (resourceType)
                {
                    case ResourceType.Gold:
                        gold += num;
                        break;
                    case ResourceType.Power:
                        power += num;
                        break;
                    case ResourceType.Diamond:
                        diamond += num;
                        break;
                }
            }

            return goodsList;
        }

        /// <summary>
        /// Parses one "type_count_id" entry, which needs at least three fields; fields that fail to
        /// parse read as 0. Types 1, 2 and 4 set a currency type and return null. Type 3 returns
        /// the item id repeated count times with type None, and any other type returns null with
        /// None.
        /// </summary>
        public List<int> ParseReward(string reward, out ResourceType resourceType, out int num)
        {
            string[] param = reward.Split('_');
            int.TryParse(param[0], NumberStyles.Float, CultureInfo.InvariantCulture, out int rewardId);
            int.TryParse(param[1], NumberStyles.Float, CultureInfo.InvariantCulture, out num);
            int.TryParse(param[2], NumberStyles.Float, CultureInfo.InvariantCulture, out int itemId);
            switch (rewardId)
            {
                case 4:
                    resourceType = ResourceType.Power;
                    break;
                case 1:
                    resourceType = ResourceType.Diamond;
                    break;
                case 2:
                    resourceType = ResourceType.Gold;
                    break;
                case 3:
                    resourceType = ResourceType.None;
                    List<int> list = new List<int>();
                    for (int i = 0; i < num; i++)
                    {
                        list.Add(itemId);
                    }

                    return list;
                default:
                    resourceType = ResourceType.None;
                    break;
            }

            return null;
        }

        private void LoadTitleList(IList<int> titleList)
        {
            // Replaces rather than merges, so a null list leaves no title activated.
            _activateTitles.Clear();
            if (titleList != null && titleList.Count > 0)
            {
                _activateTitles.AddRange(titleList);
            }
        }

        /// <summary>
        /// Clears the outgoing field before copying, so it holds exactly the activated numbers.
        /// </summary>
        public void GetTitleListToServer(RepeatedField<int> titleList)
        {
            titleList.Clear();
            titleList.AddRange(_activateTitles);
        }

        [Event(EventIdDef.LoadScenePriority40)]
        public void OnLoadScene(IEvent e)
        {
            LoadSceneContext sceneContext = e.GetContext() as LoadSceneContext;
            if (!sceneContext.FirstLoad)
            {
                return;
            }

            Clientproto.Scene scene = sceneContext.Data;
            if (scene.SceneId != (int)RoleSceneId.ViceIsland || scene.ViceIsland == null)
            {
                return;
            }

            // Set directly, which skips SetWearTitle's check and its ViceIslandTitleChange event;
            // only the state-change event below fires.
            _wearNumber = scene.ViceIsland.CurTitle;
            LoadTitleList(scene.ViceIsland.TitleList);
            // 称号状态更新
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ViceIslandTitleStateChange);
        }
    }
}
