/*
 * Keeps created entities in a two-level registry, first by entity type and then by entity id, and
 * offers lookups over it. Creation goes through EntityBase.CreateEntity, and the entity is
 * registered under the type it reports, so lookups must use that same type. Destroying only drops
 * the registry's reference; nothing is called on the entity itself. Deactivate empties the whole
 * registry. Lookups on a type with no bucket return null rather than an empty result.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using Hotfix.Common.Constant;
using Hotfix.Engine.Manager;
using vFrame.Core.Loggers;
using Game.Constant;

namespace Hotfix.Engine.Entity
{
    public class EntityManager : ClientManager, IEntityManager
    {
        public override UniTask Activate()
        {
            return UniTask.CompletedTask;
        }

        public override UniTask Deactivate()
        {
            DestroyAllEntities();
            return UniTask.CompletedTask;
        }

        // entity manager
        private readonly Dictionary<EntityDef.EntityType, Dictionary<ulong, EntityBase>> _entities = new Dictionary<EntityDef.EntityType, Dictionary<ulong, EntityBase>>();
        
        public EntityBase CreateEntity(Type type, object context)
        {
            var entity = EntityBase.CreateEntity(type, context);
            if (entity == null)
            {
                Logger.Warning(LogTagDef.View, "CreateEntity Instance {0} failed", type.ToString());
                return null;
            }
            var entityType = entity.GetEntityType();
            if (!_entities.ContainsKey(entityType))
            {
                _entities[entityType] = new Dictionary<ulong, EntityBase>();
            }
            // An entity whose id is already in the bucket replaces the earlier one.
            _entities[entityType][entity.EntityId] = entity;
            return entity;
        }

        public T CreateEntity<T>(object context = null) where T : EntityBase
        {
            var ret = CreateEntity(typeof(T), context);
            // Yields null both when creation fails and when the created entity is not a T.
            return ret as T;
        }

        public void DestroyEntity(EntityBase entity)
        {
            // The type's bucket must exist: the indexer throws KeyNotFoundException when no entity
            // of this type was registered or the bucket was cleared. An unknown id in an existing
            // bucket is ignored.
            var entityType = entity.GetEntityType();
            _entities[entityType].Remove(entity.EntityId);
        }

        public void DestroyAllEntities(EntityDef.EntityType entityType)
        {
            if (!_entities.TryGetValue(entityType, out var entitiesOfType))
            {
                return;
            }
            entitiesOfType.Clear();
            _entities.Remove(entityType);
        }

        public void DestroyAllEntities()
        {
            foreach (var pair in _entities)
            {
                pair.Value?.Clear();
            }
            _entities.Clear();
        }

        public EntityBase GetEntity(EntityDef.EntityType entityType, ulong eId)
        {
            if (!_entities.TryGetValue(entityType, out var entitiesOfType))
            {
                return null;
            }
            if (!entitiesOfType.TryGetValue(eId, out var ret))
            {
                return null;
            }
            return ret;
        }

        public T GetEntity<T>(EntityDef.EntityType entityType, ulong eId) where T : EntityBase
        {
            var ret = GetEntity(entityType, eId);
            return ret as T;
        }

        public EntityBase GetEntity(EntityDef.EntityType entityType, Func<EntityBase, bool> filter)
        {
            if (!_entities.TryGetValue(entityType, out var entitiesOfType))
            {
                return null;
            }
            // Returns the first match in dictionary enumeration order, so when several entities
            // match, which one comes back is not fixed.
            foreach (var kv in entitiesOfType)
            {
                if (filter.Invoke(kv.Value))
                {
                    return kv.Value;
                }
            }
            return null;
        }

        public T GetEntity<T>(EntityDef.EntityType entityType, Func<EntityBase, bool> filter) where T : EntityBase
        {
            var ret = GetEntity(entityType, filter);
            return ret as T;
        }

        public IEnumerable<EntityBase> GetEntities(EntityDef.EntityType entityType)
        {
            if (!_entities.TryGetValue(entityType, out var entitiesOfType))
            {
                return null;
            }
            // Copies the values into an array, so callers may create or destroy entities while
            // iterating the result.
            return entitiesOfType?.Values.ToArray();
        }

        public IEnumerable<T> GetEntities<T>(EntityDef.EntityType entityType) where T : EntityBase
        {
            var entities = GetEntities(entityType);
            // Entities that are not a T become null entries, so the list keeps the same count as
            // the bucket.
            return entities?.Select(entityBase => entityBase as T).ToList();
        }

        public IEnumerable<EntityBase> GetEntities(EntityDef.EntityType entityType, Func<EntityBase, bool> filter)
        {
            if (!_entities.TryGetValue(entityType, out var entitiesOfType))
            {
                return null;
            }
            // Unlike the unfiltered overload, this query is lazy: it runs over the live bucket
            // when enumerated, and changing that bucket during enumeration makes the dictionary
            // enumerator throw.
            return entitiesOfType?.Where((kv) => filter.Invoke(kv.Value)).Select((kv) => kv.Value); 
        }

        public IEnumerable<T> GetEntities<T>(EntityDef.EntityType entityType, Func<EntityBase, bool> filter) where T : EntityBase
        {
            var entities = GetEntities(entityType, filter);
            // ToList runs the lazy query now and gives a snapshot.
            return entities?.Select((entityBase) => entityBase as T).ToList();
        }

        public EntityBase GetSingleEntity(EntityDef.EntityType entityType)
        {
            if (!_entities.TryGetValue(entityType, out var entitiesOfType))
            {
                return null;
            }
            // Returns the first entity the bucket enumerates, or null if the bucket is empty.
            return entitiesOfType?.Select((kv) => kv.Value)?.FirstOrDefault();
        }
    }
}
