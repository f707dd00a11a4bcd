/*
 * Entity manager contract: entities are created from a type and a context object, grouped by
 * EntityType, and found by ulong id or by a predicate. Each lookup has a plain form returning
 * EntityBase and a generic form restricted to EntityBase subclasses.
 */
using System;
using System.Collections.Generic;
using static Hotfix.Common.Constant.EntityDef;
using Hotfix.Engine.Base;
using Hotfix.Engine.Manager;

namespace Hotfix.Engine.Entity
{
    public interface IEntityManager : IClientManager, IBaseObject
    {
        EntityBase CreateEntity(Type type, object context);
        /// <summary>
        /// Here the context argument is optional and defaults to null, unlike in the Type overload
        /// above.
        /// </summary>
        T CreateEntity<T>(object context = null) where T : EntityBase;

        void DestroyEntity(EntityBase entity);
        void DestroyAllEntities();
        void DestroyAllEntities(EntityType entityType);

        EntityBase GetEntity(EntityType entityType, ulong eId);
        T GetEntity<T>(EntityType entityType, ulong eId) where T : EntityBase;

        EntityBase GetEntity(EntityType entityType, Func<EntityBase, bool> filter);
        T GetEntity<T>(EntityType entityType, Func<EntityBase, bool> filter) where T : EntityBase;

        IEnumerable<EntityBase> GetEntities(EntityType entityType);
        IEnumerable<T> GetEntities<T>(EntityType entityType) where T : EntityBase;

        IEnumerable<EntityBase> GetEntities(EntityType entityType, Func<EntityBase, bool> filter);
        IEnumerable<T> GetEntities<T>(EntityType entityType, Func<EntityBase, bool> filter) where T : EntityBase;

        /// <summary>
        /// Takes only an EntityType, with no id or filter.
        /// </summary>
        EntityBase GetSingleEntity(EntityType entityType);
    }
}
