/*
 * HeroEntityContext carries a hero's npc id, level and exp. HeroEntity turns these into integer
 * properties keyed by HeroVariableKeys. Initialization stores the npc id and seeds level 1 with
 * the base attributes from the NPC record. It then applies per-level growth up to the saved level
 * without raising events, and finally stores the exp. AddExp adds to the stored exp, and
 * CheckExpUpgrade walks the level table spending exp until a threshold is not met.
 * SetPropertyByLevel then adds the growth multiplied by the number of levels gained and dispatches
 * level events listing only the positive gains.
 */
using Clientproto;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using System.Collections.Generic;
using UnityEngine;
using XlsxConvert.Auto.NpcConf;
using Hotfix.Game.Modules.Npc;

namespace Hotfix.Game.Entities
{
    public class HeroEntityContext
    {
        public readonly int NpcId;
        public readonly int Level;
        public readonly int Exp;

        public HeroEntityContext(int npcId,int level, int exp)
        {
            NpcId = npcId;
            Level = level;
            Exp = exp;
        }
    }
    
    public partial class HeroEntity : EntityBase
    {
        /// <summary>
        /// Returns false when the context is not a HeroEntityContext or when no NPC record exists
        /// for its id.
        /// </summary>
        protected override bool InitializeProperties(object context)
        {
            var heroCtx = context as HeroEntityContext;
            if (heroCtx == null)
            {
                Debug.LogError($"Cannot init HeroEntity by context!");
                return false;
            }

            var npcId = heroCtx.NpcId;
            SetIntProperty(HeroVariableKeys.NpcId, npcId);
            InitProperty(npcId);

            // Level reads 0 only when InitProperty found no NPC record and so never set it to 1.
            // This check therefore rejects unknown npc ids.
            if (GetValue(HeroVariableKeys.Level) == 0)
            {
                return false;
            }

            // 初始化加点
            SetPropertyByLevel(heroCtx.Level, false);
            
            // 计算经验情况
            SetIntProperty(HeroVariableKeys.Exp, heroCtx.Exp);
            
            // The saved exp is stored as given and is not run through CheckExpUpgrade, so an exp
            // at or above the threshold stays until the next AddExp. For a saved level of 3, the
            // per-level growth above was applied twice.
            return true;
        }
        
        //初始化属性
        private void InitProperty(int npcId)
        {
            // Without a record nothing is written, which leaves Level at 0 for the check in
            // InitializeProperties.
            var record = NpcUtils.GetNpcRecord(npcId);
            if (record == null)
            {
                return;
            }

            // Accumulators start at 0 so repeated attribute types add up. For example, Attribute1
            // and Attribute3 both Build, with values 5 and 3, give build 8.
            int build = 0, cooking = 0, felling = 0, plant = 0, combat = 0, friend = 0;
            SetPropertyByRecord(record, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
            
            // 等级和经验其他属性等其他接口进行控制
            SetIntProperty(HeroVariableKeys.Level, 1);
            SetIntProperty(HeroVariableKeys.Build, build);
            SetIntProperty(HeroVariableKeys.Cooking, cooking);
            SetIntProperty(HeroVariableKeys.Felling, felling);
            SetIntProperty(HeroVariableKeys.Plant, plant);
            SetIntProperty(HeroVariableKeys.Combat, combat);
            SetIntProperty(HeroVariableKeys.Friend, friend);
        }

        //因为二者都有这四个配置项，所以封装成一个通用方法，方便调用
        private void SetPropertyByRecord(object record, ref int build, ref int cooking, ref int felling, ref int plant, ref int combat, ref int friend)
        {
            // Base records supply Value1 to Value4, and ExpUp records supply the per-level
            // increments Up1 to Up4. A record of any other type leaves every accumulator
            // unchanged.
            var npcRecord = record as NpcConf_Npc_Record;
            if (npcRecord != null)
            {
                AddPropertyByPropertyType(npcRecord.Attribute1, npcRecord.Value1, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
                AddPropertyByPropertyType(npcRecord.Attribute2, npcRecord.Value2, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
                AddPropertyByPropertyType(npcRecord.Attribute3, npcRecord.Value3, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
                AddPropertyByPropertyType(npcRecord.Attribute4, npcRecord.Value4, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
                return;
            }

            var expUpRecord = record as NpcConf_ExpUp_Record;
            if (expUpRecord != null)
            {
                AddPropertyByPropertyType(expUpRecord.Attribute1, expUpRecord.Up1, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
                AddPropertyByPropertyType(expUpRecord.Attribute2, expUpRecord.Up2, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
                AddPropertyByPropertyType(expUpRecord.Attribute3, expUpRecord.Up3, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
                AddPropertyByPropertyType(expUpRecord.Attribute4, expUpRecord.Up4, ref build, ref cooking, ref felling, ref plant, ref combat, ref friend);
            }
        }

        //根据属性类型把数值累加到相应的属性变量
        private void AddPropertyByPropertyType(int propertyType, int value, ref int build, ref int cooking, ref int felling, ref int plant, ref int combat, ref int friend)
        {
            // Attribute types outside the six listed cases are ignored.
            switch (propertyType)
            {
                case (int)NpcPropertyType.Build:
                    build += value;
                    break;
                case (int)NpcPropertyType.Cooking:
                    cooking += value;
                    break;
                case (int)NpcPropertyType.Felling:
                    felling += value;
                    break;
                case (int)NpcPropertyType.Plant:
                    plant += value;
                    break;
                case (int)NpcPropertyType.Combat:
                    combat += value;
                    break;
                case (int)NpcPropertyType.Friend:
                    friend += value;
                    break;
            }
        }

        //获取属性值
        public int GetValue(int type)
        {
            // A property that was never set reads as 0.
            return GetIntProperty(type, 0);
        }
        // 增加经验值
        public void AddExp(int exp)
        {
            // HeroExpChange is dispatched on every call, after any level-up events raised by
            // CheckExpUpgrade.
            CheckExpUpgrade(GetValue(HeroVariableKeys.Exp) + exp);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventDef.HeroExpChange);
        }

        // 根据经验值计算是否升级，如果升级调整各项属性
        private void CheckExpUpgrade(int expCount)
        {
            // Trace: at level 1 with thresholds 100 for level 1 and 200 for level 2, an expCount
            // of 350 becomes 250 at level 2, then 50 at level 3, where 50 is below the next
            // threshold. The result is exp 50 at level 3. A missing row or a zero threshold resets
            // exp to 0 and keeps the level reached so far.
            var curLevel = GetValue(HeroVariableKeys.Level);
            var level = curLevel;
            while (true)
            {
                var levelRecord = NpcUtils.GetLevelRecord(level);
                if (levelRecord == null || levelRecord.Exp == 0)
                {
                    // 配表没跑全
                    expCount = 0;
                    break;
                }

                if (expCount < levelRecord.Exp)
                {
                    // 没达到下一级，不用说了
                    break;
                }
                
                expCount -= levelRecord.Exp;
                level++;
            }
            
            SetIntProperty(HeroVariableKeys.Exp, expCount);
            if (level > curLevel)
            {
                SetPropertyByLevel(level, true);
            }
        }

        /// <summary>
        /// Nothing changes when newLevel is not above the current level or when the npc has no
        /// ExpUp record. In the second case the level itself is not raised either.
        /// </summary>
        private void SetPropertyByLevel(int newLevel, bool needSendEvent = true)
        {
            var curLevel = GetValue(HeroVariableKeys.Level);
            if (newLevel <= curLevel)
            {
                return;
            }

            var npcId = GetValue(HeroVariableKeys.NpcId);
            var record = NpcUtils.GetExpUpRecord(npcId);
            if (record == null)
            {
                return;
            }

            // Growth scales with the levels gained. From level 2 to 5 with Up Build 4, addBuild
            // becomes 12.
            var levelDiff = newLevel - curLevel;
            // 增加属性
            int addBuild = 0, addCooking = 0, addFelling = 0, addPlant = 0, addCombat = 0, addFriend = 0;
            SetPropertyByRecord(record, ref addBuild, ref addCooking, ref addFelling, ref addPlant, ref addCombat, ref addFriend);
            addBuild *= levelDiff;
            addCooking *= levelDiff;
            addFelling *= levelDiff;
            addPlant *= levelDiff;
            addCombat *= levelDiff;
            addFriend *= levelDiff;
            
            // Each attribute is written as its current value plus the gain, so gains accumulate
            // onto the base values from InitProperty.
            SetIntProperty(HeroVariableKeys.Level, newLevel);
            SetIntProperty(HeroVariableKeys.Build, GetValue(HeroVariableKeys.Build) + addBuild);
            SetIntProperty(HeroVariableKeys.Cooking, GetValue(HeroVariableKeys.Cooking) + addCooking);
            SetIntProperty(HeroVariableKeys.Felling, GetValue(HeroVariableKeys.Felling) + addFelling);
            SetIntProperty(HeroVariableKeys.Plant, GetValue(HeroVariableKeys.Plant) + addPlant);
            SetIntProperty(HeroVariableKeys.Combat, GetValue(HeroVariableKeys.Combat) + addCombat);
            SetIntProperty(HeroVariableKeys.Friend, GetValue(HeroVariableKeys.Friend) + addFriend);
            
            // The initialization path passes false, so loading a hero raises no level events.
            if (!needSendEvent)
            {
                return;
            }

            // Only positive gains are reported; zero or negative gains are still applied above.
            // Both events receive the same context object.
            var addAttributes = new Dictionary<int, int>();
            if (addBuild > 0)
            {
                addAttributes.Add(HeroVariableKeys.Build, addBuild);
            }
            if (addCooking > 0)
            {
                addAttributes.Add(HeroVariableKeys.Cooking, addCooking);
            }
            if (addFelling > 0)
            {
                addAttributes.Add(HeroVariableKeys.Felling, addFelling);
            }
            if (addPlant > 0)
            {
                addAttributes.Add(HeroVariableKeys.Plant, addPlant);
            }
            if (addCombat > 0)
            {
                addAttributes.Add(HeroVariableKeys.Combat, addCombat);
            }
            if (addFriend > 0)
            {
                addAttributes.Add(HeroVariableKeys.Friend, addFriend);
            }
            
            var context = new HeroUpgradeContext(npcId, newLevel, addAttributes);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventDef.HeroLevelUp, context);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventDef.HeroLevelChange, context);
        }
    }
}
