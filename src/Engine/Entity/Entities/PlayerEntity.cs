/*
 * Defines the player entity: it reports the Player entity type and, when created, sets int
 * properties 2 and 3 to zero.
 */
using Hotfix.Common.Constant;
using Hotfix.Engine.Entity;

namespace Hotfix.Engine.Entity.Entities
{
    public class PlayerEntity : EntityBase
    {
        public override EntityDef.EntityType GetEntityType()
        {
            return EntityDef.EntityType.Player;
        }

        protected override bool InitializeProperties(object context)
        {
            SetIntProperty(2, 0);
            SetIntProperty(3, 0);
            return true;
        }
    }
}
