/*
 * Computes the experience an exp-book config row grants to an NPC. GetBookExp fetches the row
 * through GetRecordByBookId, which reads the ExpId column via the shared config reader and logs
 * when nothing matches. It then adds ExpUp if IsExpUp finds the NPC id among the row's
 * '|'-separated Npc entries.
 */
using System;
using Game;
using Game.Core.Configs;
using UnityEngine;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.ResourcesConf;

namespace Hotfix.Common.Utils
{
    public static class ExpBookUtil
    {
        /// <summary>
        /// Read once at static initialization, so GameApp must already provide its config reader on
        /// first use.
        /// </summary>
        private static readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();

        private const string BookId = nameof(ResourcesConf_ExpBook_Record.ExpId);
        
        private const char SplitChar = '|';
        
        public static int GetBookExp(int npcId, int bookId)
        {
            var record = GetRecordByBookId(bookId);
            var exp = 0;
            if (record != null)
            {
                exp += record.Exp;
                // Matching is exact string equality, so Npc "101|102" with npcId 102 gives Exp +
                // ExpUp, while a missing row gives 0.
                if (IsExpUp(npcId.ToString(), record.Npc))
                {
                    exp += record.ExpUp;
                }
            }

            return exp;
        }

        public static ResourcesConf_ExpBook_Record GetRecordByBookId(int bookId)
        {
            if (_reader.TryGetRecord(BookId, bookId, out ResourcesConf_ExpBook_Record record))
            {
                return record;
            }

            Debug.LogError($"Cannot find ResourcesConf_ExpBook_Record by ExpId: {bookId}");
            return null;
        }

        private static bool IsExpUp(string npcId, string npcStr)
        {
            var strs = npcStr.Split(SplitChar);
            foreach (var s in strs)
            {
                if (npcId == s)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
