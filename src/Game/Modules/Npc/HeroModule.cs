/*
 * Keeps one hero entity per npc id and derives six property tallies (build, cooking, felling,
 * plant, combat, friend) from the sum of all heroes' values. It also keeps per-attribute totals
 * built from those tallies. Hero entities come from server data or are created lazily with
 * defaults, and lazy creation triggers a full recount. ReCountProperty turns a summed value into a
 * level by walking cumulative exp thresholds in the attribute config. It then stores the level's
 * three attribute slots and refreshes the matching attribute totals. Tallies are restored from the
 * server on the first load of scene 1, and the Save methods write level, exp and attribute totals
 * back into server dictionaries.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Entity;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.NpcConf;

namespace Hotfix.Game.Modules.Npc
{
    public class HeroModule : ModuleBase
    {
        #region 数据

        /// <summary>
        /// Npc ids whose NpcConf record has Tpys 1, in config traversal order. FindUnlockedNpcIndex
        /// and GetNpcId index into this list.
        /// </summary>
        private readonly List<int> _npcList = new List<int>();

        /// <summary>
        /// At most one hero entity per npc id.
        /// </summary>
        private readonly Dictionary<int, HeroEntity> _heroEntities = new Dictionary<int, HeroEntity>();

        /// <summary>
        /// One tally per NpcPropertyType, chosen by GetPropertyCount.
        /// </summary>
        private readonly HeroPropertyCount _buildCount = new HeroPropertyCount();
        private readonly HeroPropertyCount _cookingCount = new HeroPropertyCount();
        private readonly HeroPropertyCount _fellingCount = new HeroPropertyCount();
        private readonly HeroPropertyCount _plantCount = new HeroPropertyCount();
        private readonly HeroPropertyCount _combatCount = new HeroPropertyCount();
        private readonly HeroPropertyCount _friendCount = new HeroPropertyCount();

        /// <summary>
        /// One total per NpcAttributeType, chosen by GetAttributeCount. It is written by
        /// ReCountAttribute and by the server restore.
        /// </summary>
        private readonly HeroAttributeCount _buildAttributeCount = new HeroAttributeCount();
        private readonly HeroAttributeCount _fellingAttributeCount = new HeroAttributeCount();
        private readonly HeroAttributeCount _plantAttributeCount = new HeroAttributeCount();
        private readonly HeroAttributeCount _cookingAttributeCount = new HeroAttributeCount();
        private readonly HeroAttributeCount _premiumCookingAttributeCount = new HeroAttributeCount();
        private readonly HeroAttributeCount _cookingCountAttributeCount = new HeroAttributeCount();
        private readonly HeroAttributeCount _combatCountAttributeCount = new HeroAttributeCount();
        private readonly HeroAttributeCount _friendCountAttributeCount = new HeroAttributeCount();

        #endregion

        #region interface

        private NpcModule _npcModule;
        private OrderModule _orderModule;
        private SceneModule _sceneModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            _npcModule = GetModule<NpcModule>();
            _orderModule = GetModule<OrderModule>();
            _sceneModule = GetModule<SceneModule>();

            global::Game.GameApp r = Singleton<global::Game.GameApp>.Instance();
            r.GetConfigReader().TraverseAllRecord((NpcConf_Npc_Record record) =>
            {
                // Filled once per activation. The list is never cleared, so it relies on
                // OnActivate running once.
                if (record.Tpys == 1)
                    _npcList.Add(record.NpcId);
            });
        }

        /// <summary>
        /// Returns the first list index whose npc NpcModule reports as unlocked, or -1 when none is
        /// unlocked or the list is empty.
        /// </summary>
        public int FindUnlockedNpcIndex()
        {
            for (int i = 0; i < _npcList.Count; i++)
            {
                if (IsNpcUnlocked(_npcList[i]))
                    return i;
            }

            return -1;
        }

        public bool IsNpcUnlocked(int npcId)
        {
            return _npcModule.IsNpcUnlock(npcId);
        }

        public int GetNpcId(int index)
        {
            // An index at or past the end returns -1.
            if (_npcList.Count <= index)
                return -1;

            return _npcList[index];
        }

        public int GetNpcCount()
        {
            return _npcList.Count;
        }

        public void AddHeroExp(int npcId, int addExp)
        {
            // Creates a default hero (level 1, exp 0) if none exists yet.
            var heroEntity = GetHeroEntity(npcId);

            heroEntity.AddExp(addExp);
        }

        public void InitHeroEntityByServer(int npcId, Clientproto.ItemHero hero)
        {
            // With no server hero, the error is logged and a default entity is created through
            // TryGetHeroEntity, which also recounts.
            if (hero == null)
            {
                Debug.LogError($"InitHeroEntityByServer ItemHero is null!NpcId:{npcId}");
                TryGetHeroEntity(npcId);
                return;
            }

            // Builds a new entity from the server level and exp. It replaces any existing entity
            // for this npc and does not recount the tallies.
            var context = new HeroEntityContext(npcId, hero.Level, hero.Exp);
            var entityManager = HotfixApp.Instance().GetEntityManager();
            var heroEntity = entityManager.CreateEntity<HeroEntity>(context);

            if (_heroEntities.ContainsKey(npcId))
            {
                _heroEntities[npcId] = heroEntity;
            }
            else
            {
                _heroEntities.Add(npcId, heroEntity);
            }
        }

        public HeroEntity GetHeroEntity(int npcId)
        {
            return TryGetHeroEntity(npcId);
        }

        public List<ulong> GetAllHeroEntityEid()
        {
            var ret = new List<ulong>();
            // Order follows the dictionary's enumeration.
            foreach (var entity in _heroEntities.Values)
            {
                ret.Add(entity.EntityId);
            }

            return ret;
        }

        public int GetHeroProperty(int npcId, NpcPropertyType propertyType)
        {
            // The property enum value is the key passed to the entity's GetValue. A missing hero
            // is created first.
            return TryGetHeroEntity(npcId).GetValue((int)propertyType);
        }

        /// <summary>
        /// When the npc has no hero, it creates a level 1, exp 0 entity and recounts all six
        /// tallies. The recount runs after the Add, so the new hero's values are included in the
        /// sums.
        /// </summary>
        private HeroEntity TryGetHeroEntity(int npcId)
        {
            if (!_heroEntities.TryGetValue(npcId, out var ret))
            {
                var context = new HeroEntityContext(npcId, 1, 0);
                var entityManager = HotfixApp.Instance().GetEntityManager();
                ret = entityManager.CreateEntity<HeroEntity>(context);

                _heroEntities.Add(npcId, ret);
                ReCountAllProperty();
            }

            return ret;
        }

        private void ReCountAllProperty()
        {
            // Each call also refreshes the attribute totals for that property's slots.
            ReCountProperty((int)NpcPropertyType.Build);
            ReCountProperty((int)NpcPropertyType.Cooking);
            ReCountProperty((int)NpcPropertyType.Felling);
            ReCountProperty((int)NpcPropertyType.Plant);
            ReCountProperty((int)NpcPropertyType.Combat);
            ReCountProperty((int)NpcPropertyType.Friend);
        }

        [Event(EventIdDef.LoadScenePriority30)]
        public void OnLoadScene(IEvent e)
        {
            var loadSceneContext = e.GetContext() as LoadSceneContext;
            // Only the first load of scene 1 restores tallies from the server data.
            if (!loadSceneContext.FirstLoad)
                return;

            var data = loadSceneContext.Data;
            if (data.SceneId != 1)
                return;

            InitPropertyCountByServer(data.Attrs, data.AttrsUp);
        }

        [Event(EventIdDef.NpcPropertyRecal)]
        public void OnHeroPropertyRecal(IEvent e)
        {
            var context = e.GetContext() as HeroUpgradeContext;
            if (context == null)
                return;

            // Recounts only the property ids listed as changed.
            foreach (var propertyId in context.PropertyChangeDic.Keys)
            {
                ReCountProperty(propertyId);
            }
        }

        private void InitPropertyCountByServer(IDictionary<int, Clientproto.Attr> attrs,
            IDictionary<int, int> attrsUp)
        {
            foreach (var pair in attrs)
            {
                // Keys are cast to NpcPropertyType. Unknown types or levels with no config record
                // are logged and left unchanged.
                if (!SetPropertyCountByServer((NpcPropertyType)pair.Key, pair.Value.Level, pair.Value.Exp))
                {
                    Debug.LogError("InitPropertyCountByServer cannot init HeroPropertyCount!");
                }
            }

            foreach (var pair in attrsUp)
            {
                // Keys are cast to NpcAttributeType and unknown ones are ignored. The key itself
                // is stored as the attribute type, with the value as its total.
                var attributeCount = GetAttributeCount((NpcAttributeType)pair.Key);
                attributeCount?.SetAttribute(pair.Key, pair.Value);
            }
        }

        public void SavePropertyCountToServer(IDictionary<int, Clientproto.Attr> property)
        {
            // Cleared first, then filled with level and exp for every enum value that has a tally.
            property.Clear();
            foreach (NpcPropertyType propertyType in System.Enum.GetValues(typeof(NpcPropertyType)))
            {
                var attr = GetPropertyCountByServer(propertyType);
                if (attr != null)
                {
                    property.Add((int)propertyType, attr);
                }
            }
        }

        public void SaveAttributeCountToServer(IDictionary<int, int> attribute)
        {
            // Outside scene 1 the dictionary is left untouched.
            if (_sceneModule.CurrentSceneId != 1)
                return;

            attribute.Clear();
            foreach (NpcAttributeType attributeType in System.Enum.GetValues(typeof(NpcAttributeType)))
            {
                var attributeCount = GetAttributeCount(attributeType);
                // Skips counts whose AttributeType is 0 or below. The stored key is AttributeType,
                // not the enum value.
                if (attributeCount != null && attributeCount.AttributeType > 0)
                {
                    attribute.Add(attributeCount.AttributeType, attributeCount.AttributeUp);
                }
            }
        }

        /// <summary>
        /// Returns false without changing anything when the type has no tally or the level has no
        /// config record. Otherwise it sets exp, the cumulative threshold and the level, then fills
        /// the attribute slots.
        /// </summary>
        private bool SetPropertyCountByServer(NpcPropertyType type, int level, int exp)
        {
            var count = GetPropertyCount(type);
            var attributeRecord = NpcUtils.GetAttributeRecord((int)type, level);
            if (count == null || attributeRecord == null)
                return false;

            count.Exp = exp;
            count.NextLevelExp = GetPropertyNextLevelExp((int)type, level);
            count.Level = level;
            
            // Slot i takes Attribute(i+1) and UP(i+1) into HeroAttribute, HeroAttributeB or
            // HeroAttributeC.
            for (int i = 0; i < 3; i++)
            {
                int attributeType = i switch
                {
                    0 => attributeRecord.Attribute1,
                    1 => attributeRecord.Attribute2,
                    _ => attributeRecord.Attribute3
                };

                int attributeUp = i switch
                {
                    0 => attributeRecord.UP1,
                    1 => attributeRecord.UP2,
                    _ => attributeRecord.UP3
                };

                // A slot whose type or up value is 0 keeps whatever it held before.
                if (attributeType !=0 && attributeUp != 0)
                {
                    var attributeCount = i switch
                    {
                        0 => count.HeroAttribute,
                        1 => count.HeroAttributeB,
                        _ => count.HeroAttributeC
                    };

                    attributeCount.SetAttribute(attributeType, attributeUp);
                }
            }

            return true;
        }

        public bool GMSetPropertyCount(NpcPropertyType propertyType, int level)
        {
            // Sets the level with exp 0, then rebuilds the totals for the three attribute types
            // now in this tally's slots.
            if (!SetPropertyCountByServer(propertyType, level, 0))
            {
                return false;
            }

            var count = GetPropertyCount(propertyType);
            ReCountAttribute(new int[] { count.HeroAttribute.AttributeType, count.HeroAttributeB.AttributeType, count.HeroAttributeC.AttributeType });

            return true;
        }

        public HeroPropertyCount GetPropertyCount(NpcPropertyType propertyType)
        {
            switch (propertyType)
            {
                case NpcPropertyType.Build:
                    return _buildCount;
                case NpcPropertyType.Cooking:
                    return _cookingCount;
                case NpcPropertyType.Felling:
                    return _fellingCount;
                case NpcPropertyType.Plant:
                    return _plantCount;
                case NpcPropertyType.Combat:
                    return _combatCount;
                case NpcPropertyType.Friend:
                    return _friendCount;
            }

            // Any other enum value has no tally.
            return null;
        }

        public Clientproto.Attr GetPropertyCountByServer(NpcPropertyType propertyType)
        {
            var count = GetPropertyCount(propertyType);
            if (count == null)
                return null;

            // A fresh snapshot holding only exp and level.
            var ret = new Clientproto.Attr
            {
                Exp = count.Exp,
                Level = count.Level
            };
            
            return ret;
        }

        public HeroAttributeCount GetAttributeCount(NpcAttributeType attributeType)
        {
            switch (attributeType)
            {
                case NpcAttributeType.Build:
                    return _buildAttributeCount;
                case NpcAttributeType.Felling:
                    return _fellingAttributeCount;
                case NpcAttributeType.Plant:
                    return _plantAttributeCount;
                case NpcAttributeType.Cooking:
                    return _cookingAttributeCount;
                case NpcAttributeType.PremiumCooking:
                    return _premiumCookingAttributeCount;
                case NpcAttributeType.CookingCount:
                    return _cookingCountAttributeCount;
                case NpcAttributeType.Combat:
                    return _combatCountAttributeCount;
                case NpcAttributeType.Friend:
                    return _friendCountAttributeCount;
            }

            // Any other attribute type has no total.
            return null;
        }

        /// <summary>
        /// Sums every hero's value for the property. It then walks config levels from 0, adding
        /// each level's Exp to a cumulative threshold and stopping when the sum falls below it. For
        /// example, sum 250 with level Exp 100 then 200: threshold 100 is reached, so level becomes
        /// 1; threshold 300 is not, so it stops at level 1 with threshold 300. Attribute slots come
        /// from the records of levels 0 through the final level.
        /// </summary>
        public void ReCountProperty(int propertyType)
        {
            var count = GetPropertyCount((NpcPropertyType)propertyType);
            if (count == null)
                return;

            int curLevel = count.Level;

            int level = 0;
            int entitiesExp = 0;
            int entityCount = 0;

            foreach (var pair in _heroEntities)
            {
                var entity = pair.Value;
                if (entity == null)
                {
                    Debug.LogError($"ReCountProperty invalid HeroEntity! Npc id is {pair.Key}");
                    continue;
                }

                entityCount += entity.GetValue(propertyType);
            }

            // Slot types and up values carried across levels. A later level overwrites an earlier
            // level's up value for the same slot.
            var attributeIds = new int[3];
            var attributeUp = new int[3];

            while (true)
            {
                var record = NpcUtils.GetAttributeRecord(propertyType, level);
                // A missing record at any level returns at once. The tally, attributes and
                // level-up event are then left as they were.
                if (record == null)
                    return;

                for (int i = 0; i < attributeUp.Length; i++)
                {
                    int attributeId = i switch
                    {
                        0 => record.Attribute1,
                        1 => record.Attribute2,
                        _ => record.Attribute3
                    };

                    if (attributeId <= 0)
                        continue;

                    // A slot whose type differs from an earlier level's is logged, and that
                    // level's value for the slot is ignored.
                    if (attributeIds[i] != 0 && attributeIds[i] != attributeId)
                    {
                        Debug.LogError("Hero Attribute invalid type!");
                        continue;
                    }

                    attributeIds[i] = attributeId;
                    attributeUp[i] = i switch
                    {
                        0 => record.UP1,
                        1 => record.UP2,
                        _ => record.UP3
                    };
                }

                // Exp 0 or below marks the maximum level. Sum and threshold are zeroed and the
                // walk stops at this level.
                if (record.Exp <= 0)
                {
                    // 满级
                    entityCount = 0;
                    entitiesExp = 0;
                    break;
                }

                entitiesExp += record.Exp;
                // The sum is below this level's cumulative threshold, so the level is not passed.
                if (entityCount < entitiesExp)
                    break;

                level++;
            }

            if (level != curLevel)
            {
                // On any level change, OrderModule is told, and NpcPropertyLevelUp is sent with
                // (property, new level, old level).
                _orderModule.OnCookingLevelUp((NpcPropertyType)propertyType, level);
                global::Game.GameApp r = Singleton<global::Game.GameApp>.Instance();
                r.GetEventDispatcher().DispatchEvent((int)EventIdDef.NpcPropertyLevelUp, (propertyType, level, curLevel));
            }

            // Passes the level, the summed hero value and the cumulative threshold to the tally.
            count.SetProperty(level, entityCount, entitiesExp);
            
            count.HeroAttribute.SetAttribute(attributeIds[0], attributeUp[0]);
            count.HeroAttributeB.SetAttribute(attributeIds[1], attributeUp[1]);
            count.HeroAttributeC.SetAttribute(attributeIds[2], attributeUp[2]);

            // Rebuilds totals for the three slot types just stored.
            ReCountAttribute(attributeIds);
        }

        /// <summary>
        /// For each given attribute type, sums AttributeUp from every slot of every property tally
        /// that has that type, then writes the sum into that type's total. For example, build slot
        /// up 5 plus cooking slot up 3 of the same type gives 8.
        /// </summary>
        private void ReCountAttribute(IList<int> changeAttributes)
        {
            var propertyTypes =  System.Enum.GetValues(typeof(NpcPropertyType));

            int[] attributeCounts = new int[changeAttributes.Count];
            foreach (NpcPropertyType type in propertyTypes)
            {
                var propertyCount = GetPropertyCount(type);
                if (propertyCount == null)
                    continue;

                for (int i = 0; i < 3; i++)
                {
                    var attributeCount = i switch
                    {
                        0 => propertyCount.HeroAttribute,
                        1 => propertyCount.HeroAttributeB,
                        _ => propertyCount.HeroAttributeC
                    };

                    int attribute = attributeCount.AttributeType;
                    if (attribute <= 0)
                        continue;

                    // If a type appears twice in the list, IndexOf puts the whole sum at its first
                    // position.
                    if (changeAttributes.Contains(attribute))
                    {
                        attributeCounts[changeAttributes.IndexOf(attribute)] += attributeCount.AttributeUp;
                    }
                }
            }

            for (int i = 0; i < changeAttributes.Count; i++)
            {
                int attribute = changeAttributes[i];
                var count = GetAttributeCount((NpcAttributeType)attribute);
                // Types with no matching NpcAttributeType total are skipped.
                count?.SetAttribute(attribute, attributeCounts[i]);
            }
        }

        /// <summary>
        /// Returns the cumulative Exp over levels 0 through level, skipping levels with no record.
        /// It returns 0 if any of them has Exp 0 or below, meaning the maximum level. For example,
        /// Exp 100 and 200 at level 1 give 300, the same threshold ReCountProperty computes.
        /// </summary>
        private static int GetPropertyNextLevelExp(int propertyId, int level)
        {
            int exp = 0;
            for (int i = 0; i <= level; i++)
            {
                var attributeRecord = NpcUtils.GetAttributeRecord(propertyId, i);
                if (attributeRecord == null)
                    continue;

                if (attributeRecord.Exp <= 0)
                    return 0;

                exp += attributeRecord.Exp;
            }

            return exp;
        }

        #endregion
    }
}
