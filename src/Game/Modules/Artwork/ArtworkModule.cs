/*
 * Lists the ids of statue records whose artwork counts as unlocked, meaning at least one of the
 * record's five areas is in the Activated state. Areas are read through AreaModule, which is
 * fetched on activation, so GetUnlockedArtwork needs the module to be activated first.
 */
using System.Collections.Generic;
using Game.Common;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.ViceIsland;

namespace Hotfix.Game.Modules.Artwork
{
    public class ArtworkModule : ModuleBase
    {
        private AreaModule _areaModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            _areaModule = GetModule<AreaModule>();
        }

        /// <summary>
        /// The config reader is fetched when the module object is constructed, before OnActivate
        /// runs.
        /// </summary>
        private readonly IConfigReader _configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();

        private bool IsArtworkUnlocked(ViceIsland_Statue_Record record)
        {
            bool IsAreaUnlocked(int areaId)
            {
                var area = _areaModule.GetArea(areaId);
                // A null area counts as locked, as does any state other than Activated.
                return area != null && area.State == AreaState.Activated;
            }

            return IsAreaUnlocked(record.Area) || IsAreaUnlocked(record.Area1) || IsAreaUnlocked(record.Area2) ||
                   IsAreaUnlocked(record.Area3) || IsAreaUnlocked(record.Area4);
        }

        public List<int> GetUnlockedArtwork()
        {
            var res = new List<int>();
            // Ids are added in the order the config reader traverses the records.
            _configReader.TraverseAllRecord((ViceIsland_Statue_Record record) =>
            {
                if (IsArtworkUnlocked(record))
                {
                    res.Add(record.Id);
                }
            });
            return res;
        }
    }
}
