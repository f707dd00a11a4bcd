/*
 * Looks up NPC config rows (NPC, level, exp-up and attribute tables) from the shared config reader
 * by their key columns, and builds asset paths for an NPC's icon and drawing. Every getter logs an
 * error and returns null when no row matches, and the path helpers turn that null into an empty
 * string. The reader is fetched once, when the class is first used.
 */
using Game;
using Game.Core.Configs;
using UnityEngine;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using XlsxConvert.Auto;
using XlsxConvert.Auto.NpcConf;

namespace Hotfix.Common.Utils
{
    public static class NpcUtils
    {
        private static readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();

        /// <summary>
        /// These constants hold column names taken with nameof, so NpcId is the string "NpcId" and
        /// serves as the key column for both the Npc and ExpUp tables, while PropertyId resolves to
        /// "AttributeId".
        /// </summary>
        private const string NpcId = nameof(NpcConf_Npc_Record.NpcId);
        private const string Level = nameof(NpcConf_Level_Record.Level);
        private const string PropertyId = nameof(NpcConf_Attribute_Record.AttributeId);
        
        public static NpcConf_Npc_Record GetNpcRecord(int npcId)
        {
            if (_reader.TryGetRecord(NpcId, npcId, out NpcConf_Npc_Record record))
            {
                return record;
            }

            Debug.LogError($"Cannot find NpcConf_Npc_Record by NpcId:{npcId}!");
            return null;
        }

        public static NpcConf_Level_Record GetLevelRecord(int level)
        {
            if (_reader.TryGetRecord(Level, level, out NpcConf_Level_Record record))
            {
                return record;
            }

            Debug.LogError($"Cannot find NpcConf_Level_Record by Level:{level}!");
            return null;
        }

        public static NpcConf_ExpUp_Record GetExpUpRecord(int npcId)
        {
            if (_reader.TryGetRecord(NpcId, npcId, out NpcConf_ExpUp_Record record))
            {
                return record;
            }

            Debug.LogError($"Cannot find NpcConf_ExpUp_Record by NpcId:{npcId}!");
            return null;
        }

        public static NpcConf_Attribute_Record GetAttributeRecord(int propertyId, int level)
        {
            // Attribute rows are keyed by two columns together, so both the attribute id and the
            // level must match.
            if (_reader.TryGetRecord(PropertyId, propertyId, Level, level, out NpcConf_Attribute_Record record))
            {
                return record;
            }

            Debug.LogError($"Cannot find NpcConf_Attribute_Record by PropertyId:{propertyId} Level:{level}!");
            return null;
        }
        
        public static string GetNpcIconPath(int npcId)
        {
            var record = NpcUtils.GetNpcRecord(npcId);
            // Callers get "" rather than null for an unknown NPC, so a path check must test for an
            // empty string.
            return record != null
                ? PathUtils.Combine("Assets/Bundles/UI/UICommon/Npc/", record.Icon)
                : "";
        }
        
        public static string GetNpcDrawPath(int npcId)
        {
            var record = NpcUtils.GetNpcRecord(npcId);
            return record != null
                ? PathUtils.Combine("Assets/Bundles/UI/UICommon/Npc/", record.Animation)
                : "";
        }
    }
}
