/*
 * Builds one level of badge nodes under a single parent node, with one node and one BadgeTrigger
 * for each badge id the subclass reports. Every interest event runs OnPreEvent and then a full
 * BuildTree, which compares the reported ids with _badgeDict. New ids get a node under the parent
 * and a trigger created by reflection. Ids no longer reported have their trigger disposed and
 * their node destroyed, and ids already held are left untouched. OnDispose tears down every node
 * and trigger still held.
 */
using System;
using System.Collections.Generic;
using Game.Constant;
using vFrame.Core.Events;
using vFrame.Core.ObjectPools;
using vFrame.Core.ObjectPools.Builtin;

namespace Hotfix.Game.Modules.Badge
{
    public abstract class BadgeTreeBuilder_Depth1 : BadgeTreeBuilder
    {
        protected class BadgeBuilderContext
        {
            public string BadgeId;
            public object UserData;
        }

        /// <summary>
        /// Maps each badge id this builder created to the trigger that feeds its node; these are
        /// the ids it must destroy on removal or dispose.
        /// </summary>
        private readonly Dictionary<string, BadgeTrigger> _badgeDict;

        protected BadgeTreeBuilder_Depth1(BadgeTree tree) : base(tree)
        {
            _badgeDict = new Dictionary<string, BadgeTrigger>();
        }

        public override void OnEvent(IEvent e)
        {
            OnPreEvent(e);
            BuildTree();
        }

        public override void OnDispose()
        {
            foreach (var pair in _badgeDict)
            {
                var badgeId = pair.Key;
                var trigger = pair.Value;
                Tree.DestroyNode(badgeId);
                trigger.Dispose();
            }
            _badgeDict.Clear();
        }

        protected abstract IEnumerable<BadgeBuilderContext> GetBadgeContexts();

        protected abstract string GetParentBadgeId();

        protected abstract Type GetBadgeTriggerType();

        protected virtual void OnPreEvent(IEvent e)
        {
        }

        public override void BuildTree()
        {
            var definedIdSet = ObjectPool<HashSet<string>, HashSetAllocator<string>>.Shared.Get();
            foreach (var context in GetBadgeContexts())
            {
                var badgeId = context.BadgeId;
                definedIdSet.Add(badgeId);
                
                // A duplicate id within one pass is created only once, because its first
                // occurrence is already in the dictionary.
                var hasExist = _badgeDict.ContainsKey(badgeId);
                if (!hasExist)
                {
                    var trigger = CreateNodeAndTrigger(badgeId, context.UserData);
                    _badgeDict[badgeId] = trigger;
                }
            }
            // E.g. held {a, b} and reported {b, c}: c was just created above, and this call
            // disposes and destroys a while b stays.
            RemoveNonExistBadges(definedIdSet);
            ObjectPool<HashSet<string>, HashSetAllocator<string>>.Shared.Return(definedIdSet);
        }

        private BadgeTrigger CreateNodeAndTrigger(string badgeId, object userData)
        {
            var triggerType = GetBadgeTriggerType();
            var parentBadgeId = GetParentBadgeId();

            var parentNode = Tree.GetNode(parentBadgeId);
            if (parentNode == null)
                throw new BadgeTreeNodeNotFoundException(parentBadgeId);
            var newNode = Tree.CreateNode(badgeId);
            parentNode.AddChild(newNode);

            // The trigger type needs a public constructor that takes the new node and the user
            // data; a result that is not a BadgeTrigger throws.
            if (!(Activator.CreateInstance(triggerType, newNode, userData) is BadgeTrigger trigger))
                throw new BadgeException($"Create trigger failed: {triggerType}");

            trigger.InitialLoad();
            return trigger;
        }

        private void RemoveNonExistBadges(HashSet<string> newIds)
        {
            var toRemove = ObjectPool<HashSet<string>, HashSetAllocator<string>>.Shared.Get();

            // Stale ids are gathered first because removing from _badgeDict while enumerating its
            // keys would throw.
            foreach (var oldId in _badgeDict.Keys)
            {
                if (!newIds.Contains(oldId))
                    toRemove.Add(oldId);
            }

            foreach (var badgeId in toRemove)
            {
                if (_badgeDict.TryGetValue(badgeId, out var existTrigger))
                    existTrigger.Dispose();
                _badgeDict.Remove(badgeId);
                Tree.DestroyNode(badgeId);
            }

            ObjectPool<HashSet<string>, HashSetAllocator<string>>.Shared.Return(toRemove);
        }
    }
}
