/*
 * Decides whether merge tips are shown, from a persisted count of merges whose item total was not
 * a multiple of five. MergeCheck feeds in each merge's total, and ShowMergeTips also requires
 * guide group 3 to be complete. _guideModule is only assigned in OnActivate, so ShowMergeTips
 * depends on activation having run first.
 */
using Hotfix.Common.Utils;
using Game.Common;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Guide;
using UnityEngine;

namespace Hotfix.Game.Modules.Goods
{
    public class MergeTipsModule : ModuleBase
    {
        private static readonly int MaxBadMergeCount = FunctionUtils.GetIntValue(76);
        private const string BadMergeCountKey = "BadMergeCount";
        private GuideModule _guideModule;
        /// <summary>
        /// Starts at the maximum, and LoadBadMergeCount defaults to it, so tips are on until a
        /// merge with a total that is a multiple of five resets the count.
        /// </summary>
        private int _badMergeCount = MaxBadMergeCount;

        public bool ShowMergeTips()
        {
            if (!_guideModule.GuideGroupIsComplete(3))
                return false;
            
            return _badMergeCount >= MaxBadMergeCount;
        }

        protected override void OnActivate()
        {
            _guideModule = GetModule<GuideModule>();
            LoadBadMergeCount();
            base.OnActivate();
        }

        private void LoadBadMergeCount()
        {
            _badMergeCount = PlayerPrefsUtils.GetInt(BadMergeCountKey, MaxBadMergeCount);
        }

        private void SaveBadMergeCount()
        {
            PlayerPrefsUtils.SetInt(BadMergeCountKey, _badMergeCount);
            PlayerPrefsUtils.Save();
        }

        /// <summary>
        /// Counts below the maximum are kept only in memory; the count is saved once it reaches the
        /// maximum and then clamped to it, so with a maximum of 3, going from 2 to 3 saves 3.
        /// </summary>
        private bool AddBadMergeCount()
        {
            _badMergeCount++;
            if(_badMergeCount >= MaxBadMergeCount)
            {
                SaveBadMergeCount();
            }

            _badMergeCount = Mathf.Clamp(_badMergeCount, 0, MaxBadMergeCount);
            return _badMergeCount >= MaxBadMergeCount;
        }

        private void ResetBadMergeCount()
        {
            _badMergeCount = 0;
            SaveBadMergeCount();
        }

        /// <summary>
        /// Totals under 3 are ignored; 5 or 10 reset the count to 0 and save it, while 3, 4, 6 or 7
        /// each add one.
        /// </summary>
        public void MergeCheck(int total)
        {
            if (total < 3)
                return;

            if (total % 5 == 0)
            {
                ResetBadMergeCount();
                return;
            }

            AddBadMergeCount();
        }
    }
}
