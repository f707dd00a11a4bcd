/*
 * Abstract base for entities. Each instance takes its id from a static generator shared by all
 * entities when it is constructed. The static factory builds an entity from a runtime type by
 * reflection and then lets the subclass fill its properties from a context. It returns null if
 * either step fails.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using vFrame.Core.Loggers;
using Game.Constant;

namespace Hotfix.Engine.Entity
{
    public abstract class EntityBase : PropertyComponent
    {
        private static readonly IdGeneratorUL IdGenerator = new IdGeneratorUL(); 
        
        protected EntityBase()
        {
            EntityId = IdGenerator.CurrendId;
        }
        
        public virtual ulong EntityId { get; }
        
        public virtual EntityDef.EntityType GetEntityType()
        {
            return EntityDef.EntityType.Undefined;
        }

        protected abstract bool InitializeProperties(object context);

        public static EntityBase CreateEntity(Type type, object context)
        {
            Logger.Debug(LogTagDef.View, "CreateEntity Instance {0}", type.ToString());
            // The type needs a parameterless constructor; a type that is not an EntityBase yields
            // null here rather than an exception.
            var entity = Activator.CreateInstance(type) as EntityBase;
            if (entity == null)
            {
                Logger.Warning(LogTagDef.Game, "CreateEntity Instance {0} failed", type.ToString());
                return null;
            }

            if (!entity.InitializeProperties(context))
            {
                Logger.Warning(LogTagDef.Game, "CreateEntity Type {0} Initialize Properties failed", type.ToString());
                return null;
            }

            return entity;
        }
    }
}
