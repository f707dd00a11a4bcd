/*
 * Tracks keys placed on the scene, each a numbered local position, in a dictionary indexed by that
 * number. Keys are created one at a time with an index read from an id generator, or loaded in
 * bulk from star bubble data on the first load of scene 2, which also restores the generator.
 * Creating a key dispatches KeyCreated with the key, and removing one dispatches KeyRemoved with
 * its index, both through the game event dispatcher.
 */
using System.Collections.Generic;
using Game;
using Game.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Key
{
    /// <summary>
    /// Built from an explicit index and position, or from a server star bubble whose PosX, PosY and
    /// PosZ become the local position.
    /// </summary>
    public class Key
    {
        public readonly ulong Index;
        public Vector3 LocalPosition;

        public Key(ulong index, Vector3 position)
        {
            Index = index;
            LocalPosition = position;
        }

        public Key(Clientproto.StarBubble starBubble)
        {
            Index = starBubble.Index;
            LocalPosition = new Vector3(starBubble.PosX, starBubble.PosY, starBubble.PosZ);
        }
    }
    public class KeyModule : ModuleBase
    {
        private readonly IdGeneratorUL _idGenerator = new IdGeneratorUL();
        private readonly Dictionary<ulong, Key> _keys = new Dictionary<ulong, Key>();

        public void CreateKey(Vector3 position)
        {
            // The index comes from CurrendId; if that index is already in _keys, Dictionary.Add
            // throws ArgumentException.
            var index = _idGenerator.CurrendId;
            var key = new Key(index, position);
            _keys.Add(index, key);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.KeyCreated,key);
        }

        public void RemoveKey(ulong keyIndex)
        {
            // Unknown indexes are ignored, so no KeyRemoved event fires for them.
            if (!_keys.TryGetValue(keyIndex, out var key))
            {
                return;
            }
            _keys.Remove(keyIndex);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.KeyRemoved,keyIndex);
        }

        public IEnumerable<Key> GetAllKeys()
        {
            // Returns the live value collection, not a copy; adding or removing keys while a
            // caller enumerates it makes that enumeration throw.
            return _keys.Values;
        }
        
        [Hotfix.Engine.Base.Components.Event(EventIdDef.LoadScenePriority40)]
        public void OnSceneLoad(IEvent e)
        {
            var ctx = e.GetContext() as LoadSceneContext;
            // Only the first load restores keys; later loads keep whatever _keys already holds.
            if (!ctx.FirstLoad)
            {
                return;
            }
            var sc = ctx.Data;
            if (sc.SceneId != 2)
            {
                return;
            }
            if (sc.ViceIsland == null)
            {
                return;
            }

            // The generator is restored from the saved StarBubbleIndex before keys are rebuilt, so
            // later CreateKey and GetKeyIndex calls read from the restored value.
            _idGenerator.SetCurrentId(sc.ViceIsland.StarBubbleIndex);
            foreach (var starBubble in sc.ViceIsland.StarBubbles)
            {
                var key = new Key(starBubble.Value);
                _keys.Add(key.Index,key);
            }
        }

        public ulong GetKeyIndex()
        {
            return _idGenerator.GetCurrentId();
        }
    }
}
