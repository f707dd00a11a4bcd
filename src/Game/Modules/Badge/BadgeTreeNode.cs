/*
 * A badge node that can have several parents and several children. A leaf stores its own value,
 * while a node with children reports the sum over its leaf descendants. Changes to the value or to
 * the children raise OnNodeChange, which BadgeTree uses to mark nodes dirty.
 */
using System;
using System.Collections.Generic;

namespace Hotfix.Game.Modules.Badge
{
	public class BadgeTreeNode : IDisposable
	{
		public Action<BadgeTreeNode> OnNodeChange;

		private Dictionary<string, BadgeTreeNode> _children;
		private HashSet<BadgeTreeNode>           _parents;
		private int                               _value;
		private readonly string                   _badgeId;

		public BadgeTreeNode(string badgeId)
		{
			_badgeId     = badgeId;
			_value       = 0;
			OnNodeChange = null;
			_children    = new Dictionary<string, BadgeTreeNode>();
			_parents     = new HashSet<BadgeTreeNode>();
		}

		/// <summary>
		/// After this, GetChildren and GetChild return null and GetValue returns the stored value.
		/// </summary>
		public void Dispose()
		{
			OnNodeChange = null;
			_children    = null;
			_parents     = null;
		}

		public string GetID()
		{
			return _badgeId;
		}

		public void SetValue(int newValue)
		{
			// Only leaves may be set this way, because a parent's value is computed from its
			// children.
			if (_children != null && _children.Count > 0)
			{
				throw new Exception("Cannot change value of non-leaf node：" + _badgeId);
			}
			SetValueInternal(newValue);
		}

		/// <summary>
		/// Skips the leaf check; on a node with children the stored value changes, but GetValue
		/// still returns the children's sum.
		/// </summary>
		public void SetRawValue(int newValue)
		{
			SetValueInternal(newValue);
		}

		public int GetValue()
		{
			if (_children == null || _children.Count <= 0)
			{
				return _value;
			}

			return CalculateRecursive(this);
		}

		/// <summary>
		/// Walks down the links and adds up the stored values of leaves. Example: B with leaf A = 2
		/// and child C, whose leaves hold 1 and 4, gives 2 + 5 = 7. A leaf reachable along two
		/// paths is counted once per path.
		/// </summary>
		private int CalculateRecursive(BadgeTreeNode node)
		{
			int value    = 0;
			var children = node.GetChildren();
			if (children == null)
			{
				return node.GetValue();
			}
			foreach (var child in children)
			{
				value += CalculateRecursive(child);
			}
			
			// Only a leaf adds its own value; a node with children adds nothing here.
			if(children.Count == 0)
			{
				value += node.GetValue();
			}
			return value;
		}

		public IReadOnlyCollection<BadgeTreeNode> GetParents()
		{
			return _parents;
		}

		public IReadOnlyCollection<BadgeTreeNode> GetChildren()
		{
			return _children?.Values;
		}

		public BadgeTreeNode GetChild(string id)
		{
			if (_children == null)
			{
				return null;
			}
			_children.TryGetValue(id, out var value);
			return value;
		}

		public BadgeTreeNode AddChild(string id)
		{
			var child = new BadgeTreeNode(id);
			return AddChild(child);
		}

		public BadgeTreeNode AddChild(BadgeTreeNode child)
		{
			if (_children.ContainsKey(child._badgeId))
			{
				throw new Exception("Children duplicated：" + child._badgeId);
			}
			// The back link lets dirty marking climb from the child to this node; this node's own
			// event fires, so the tree marks it and its ancestors.
			child._parents.Add(this);
			_children.Add(child._badgeId, child);
			OnNodeChange?.Invoke(this);
			return child;
		}

		public BadgeTreeNode GetOrAddChild(string id)
		{
			return GetChild(id) ?? AddChild(id);
		}

		public bool RemoveChild(string id)
		{
			if (_children == null || _children.Count == 0)
			{
				return false;
			}

			var node = GetChild(id);
			if (node == null)
			{
				return false;
			}
			_children.Remove(id);
			OnNodeChange?.Invoke(this);
			return true;
		}

		private void SetValueInternal(int newValue)
		{
			// An equal value raises no event, so nothing is queued.
			if (_value == newValue)
			{
				return;
			}
			_value = newValue;
			OnNodeChange?.Invoke(this);
		}

		public override string ToString()
		{
			return _badgeId;
		}
	}
}
