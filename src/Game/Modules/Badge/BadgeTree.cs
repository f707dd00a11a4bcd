/*
 * Holds every badge node in one flat map under a hidden "Root" node and batches their change
 * notifications. Nodes link to each other as parents and children, and any change marks the node
 * and all its ancestors dirty. Update then reports each dirty node once through OnValueChange with
 * its current aggregated value.
 */
using System;
using System.Collections.Generic;

namespace Hotfix.Game.Modules.Badge
{
	public class BadgeTree : IDisposable
	{
		public Action<string, int> OnValueChange;

		private BadgeTreeNode          _root = new BadgeTreeNode("Root");
		private readonly HashSet<BadgeTreeNode> _dirtyNodes;

		public BadgeTree()
		{
			_dirtyNodes = new HashSet<BadgeTreeNode>();
		}

		public void Dispose()
		{
			foreach (var child in _root.GetChildren())
			{
				child.Dispose();
			}
			_root.Dispose();
			_root = null;
		}

		public BadgeTreeNode CreateNode(string id)
		{
			// Every node is a direct child of the root wherever it sits in the hierarchy, so a
			// lookup by ID is one dictionary hit. Unsubscribing before subscribing keeps a
			// repeated CreateNode from attaching the handler twice.
			var node = _root.GetOrAddChild(id);
			node.OnNodeChange -= OnNodeChange;
			node.OnNodeChange += OnNodeChange;
			return node;
		}

		public void DestroyNode(string id)
		{
			var node = _root.GetChild(id);
			if (node == null)
			{
				return;
			}
			// The parents include the root, so this also takes the node out of the lookup map.
			foreach(var parent in node.GetParents())
			{
				parent.RemoveChild(id);
			}
			node.Dispose();
		}

		public BadgeTreeNode GetNode(string id)
		{
			return _root.GetChild(id);
		}

		public void SetValue(string id, int newValue)
		{
			var node = _root.GetChild(id);
			if (node == null)
			{
				throw new BadgeTreeNodeNotFoundException(id);
			}
			node.SetValue(newValue);
		}

		public void SetRawValue(string id, int newValue)
		{
			var node = _root.GetChild(id);
			if (node == null)
			{
				throw new BadgeTreeNodeNotFoundException(id);
			}
			node.SetRawValue(newValue);
		}

		public int GetValue(string id)
		{
			// The root is not its own child, so without this check asking for it would throw.
			if (id == "Root")
			{
				return 0;
			}
			var node = _root.GetChild(id);
			if (node == null)
			{
				throw new BadgeTreeNodeNotFoundException(id);
			}
			var value = node.GetValue();
			return value;
		}

		public void Update()
		{
			if (_dirtyNodes.Count == 0)
			{
				return;
			}

			// The set holds each node once, so several changes in one tick give one callback with
			// the latest value. Example: leaf A is under B, whose other leaf holds 1; setting A to
			// 2 marks A and B, and Update reports (A, 2) and (B, 3).
			foreach (var node in _dirtyNodes)
			{
				var id = node.GetID();
				var value = node.GetValue();
				OnValueChange?.Invoke(id, value);
			}
			_dirtyNodes.Clear();
		}

		private void OnNodeChange(BadgeTreeNode node)
		{
			MarkNodeDirtyRecursive(node);
		}

		private void MarkNodeDirtyRecursive(BadgeTreeNode node)
		{
			// Stops at the root, which is a parent of every node, so the root is never reported.
			// Parent links must not form a loop, because there is no visited set.
			if (node.GetID() == "Root")
			{
				return;
			}
			_dirtyNodes.Add(node);
			foreach (var parent in node.GetParents())
			{
				MarkNodeDirtyRecursive(parent);
			}
		}
	}
}
