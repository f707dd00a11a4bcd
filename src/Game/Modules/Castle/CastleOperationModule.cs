/*
 * Keeps an in-memory list of castle entity ids and resolves the goods module when the module is
 * activated.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;

namespace Hotfix.Game.Modules.Castle
{
    public class CastleOperationModule : ModuleBase
    {
        private GoodsModule _goodsModule;

        private readonly List<ulong> _castleEntityIds = new List<ulong>();

        protected override void OnActivate()
        {
            base.OnActivate();
            _goodsModule = GetModule<GoodsModule>();
        }

        public void AddCastleEntity(ulong entityId)
        {
            _castleEntityIds.Add(entityId);
        }

        /// <summary>
        /// Returns the live internal list rather than a copy, so changes made by callers alter the
        /// stored ids; duplicate adds are kept.
        /// </summary>
        public List<ulong> GetAllCastle()
        {
            return _castleEntityIds;
        }
    }
}
