/*
 * Keeps badge counters for the game UI and tells listeners when they change. On login it builds a
 * BadgeTree whose nodes come from the string constants of BadgeIdDef and the parent links in
 * BadgeSettings. It then creates the configured triggers on fixed nodes and the tree builders that
 * add nodes at run time. A looping timer calls BadgeTree.Update, which passes dirty nodes to
 * OnBadgeValueChange and from there to per-ID UnityEvents. Red-point data received on entering the
 * game writes raw values straight into three nodes. The tree exists only from login until
 * deactivation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Constant;
using Google.Protobuf.Collections;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Clientproto;
using Hotfix.Game.Modules.Scene;
using UnityEngine.Events;
using vFrame.Core.Events;
using vFrame.Core.Loggers;

namespace Hotfix.Game.Modules.Badge
{
	public class BadgeModule : ModuleBase
	{
		/// <summary>
		/// One UnityEvent per badge ID, carrying that badge's new aggregated value.
		/// </summary>
		private class BadgeValueChangeEvent : UnityEvent<int> { }
		private BadgeTree                              _badgeTree;
		private List<BadgeTrigger>                     _badgeTriggers;
		private List<BadgeTreeBuilder>                 _badgeTreeBuilders;
		/// <summary>
		/// Filled lazily by AddValueChangedListener; a key stays even after all of its listeners
		/// are removed.
		/// </summary>
		private Dictionary<string, BadgeValueChangeEvent> _valueChangedEvents;

		/// <summary>
		/// An invalid ID throws before anything is stored. Registering does not call the listener
		/// with the current value; read that with GetValue.
		/// </summary>
		public void AddValueChangedListener(string badgeId, UnityAction<int> callback)
		{
			if (!BadgeIdDef.IsValid(badgeId))
			{
				throw new BadgeIdInvalidException(badgeId);
			}
			if (!_valueChangedEvents.TryGetValue(badgeId, out var changeEvent))
			{
				changeEvent                    = new BadgeValueChangeEvent();
				_valueChangedEvents[badgeId] = changeEvent;
			}
			changeEvent.AddListener(callback);
		}

		public void RemoveValueChangedListener(string badgeId, UnityAction<int> callback)
		{
			if (!BadgeIdDef.IsValid(badgeId))
			{
				throw new BadgeIdInvalidException(badgeId);
			}
			// Removing from an ID that never had a listener does nothing.
			if (!_valueChangedEvents.TryGetValue(badgeId, out var changeEvent))
			{
				return;
			}
			changeEvent.RemoveListener(callback);
		}

		/// <summary>
		/// Returns the node's aggregated value, so a parent reports the sum over its leaf
		/// descendants; an ID missing from the tree throws BadgeTreeNodeNotFoundException from
		/// BadgeTree.
		/// </summary>
		public int GetValue(string badgeId)
		{
			if (!BadgeIdDef.IsValid(badgeId))
			{
				throw new BadgeIdInvalidException(badgeId);
			}
			return _badgeTree.GetValue(badgeId);
		}

		protected override void OnActivate()
		{
			base.OnActivate();
			_badgeTriggers            = new List<BadgeTrigger>();
			_badgeTreeBuilders        = new List<BadgeTreeBuilder>();
			_valueChangedEvents     = new Dictionary<string, BadgeValueChangeEvent>();
			// The loop timer starts here, before login has built a tree; OnUpdate tolerates the
			// null tree.
			RegisterTimers();
		}

		protected override void OnDeactivate()
		{
			// The timer stops first so OnUpdate cannot run during teardown; builders and triggers
			// are disposed before the tree whose nodes they were given.
			UnregisterTimers();
			DestroyAllBadgeTreeBuilders();
			DestroyAllBadgeTriggers();
			DestroyAllBadges();
			_valueChangedEvents?.Clear();
			_valueChangedEvents = null;
			base.OnDeactivate();
		}

		#region Timers
		/// <summary>
		/// Interval passed to LoopCall; change notifications are batched at this rate.
		/// </summary>
		private const   float LoopCallInterval = 0.2f;
		/// <summary>
		/// Zero means no timer is registered.
		/// </summary>
		private int _timerHandle;

		private void RegisterTimers()
		{
			// Drops an earlier timer so a repeated activation does not leave two loops running.
			if (_timerHandle > 0)
			{
				RemoveTimer(_timerHandle);
			}
			_timerHandle = LoopCall(LoopCallInterval, OnUpdate, false);
		}

		private void OnUpdate()
		{
			_badgeTree?.Update();
		}

		private void UnregisterTimers()
		{
			if (_timerHandle > 0)
			{
				RemoveTimer(_timerHandle);
			}
			_timerHandle = 0;
		}
		#endregion

		#region Events
		[Event(EventIdDef.UserLogin)]
		public void OnLogin(IEvent e)
		{
			// Order matters: triggers look up nodes and builders receive the tree, so the tree
			// must exist first.
			CreateAllFixedBadges();
			CreateAllFixedBadgeTriggers();
			CreateAllBadgeTreeBuilders();
		}

		[Event(EventIdDef.EnterGameAfter)]
		public void OnEnterScene(IEvent e)
		{
			var data = (e.GetContext() as EnterGameContext).Data;
			LoadRedPoint(data.RedPointMap);
		}
		#endregion

		public void LoadRedPoint(MapField<int, RedPointInfo> redPointMap)
		{
			// Sends pending notifications first; the values set below mark nodes dirty and are
			// reported on the next timer tick.
			_badgeTree.Update();

			foreach (var redPoint in redPointMap)
			{
				// Keys are RedPointType values; any type not handled here is logged and skipped.
				var infoKey = (RedPointType)redPoint.Key;
				switch (infoKey)
				{
					//邮件红点
					case RedPointType.Mail:
						SetBadgeValueByBoolean(BadgeIdDef.MailWindow, redPoint.Value);
						break;
					// 主商店
					case RedPointType.MainShop:
						SetBadgeValueByBoolean(BadgeIdDef.ShopWindowTab, redPoint.Value);
						break;
					case RedPointType.ActionShop:
						SetBadgeValueByBoolean(BadgeIdDef.ActionShopWindow, redPoint.Value);
						break;
					default:
						Logger.Warning(LogTagDef.Game, "Unhandled RedPointType: {0}", infoKey);
						break;
				}
			}
		}

		private void SetBadgeValueByBoolean(string badgeId, RedPointInfo redPointInfo)
		{
			// HasRedPoint becomes 1 or 0. SetRawValue skips the leaf-only check that SetValue
			// enforces, and still throws if the ID is not in the tree.
			var value = redPointInfo.HasRedPoint ? 1 : 0;
			_badgeTree?.SetRawValue(badgeId, value);
		}

		private void CreateAllFixedBadges()
		{
			_badgeTree         =  new BadgeTree();
			_badgeTree.OnValueChange += OnBadgeValueChange;

			// Takes every public static const field of BadgeIdDef, reads its value as a string and
			// drops empty ones; each becomes a direct child of the tree's root.
			var badgeValues = typeof(BadgeIdDef).GetFields(System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
												.Where(fi => fi.IsLiteral && !fi.IsInitOnly)
												.Select(x => x.GetRawConstantValue() as string).ToList().Where(value => value != "");

			foreach (var id in badgeValues)
			{
				_badgeTree.CreateNode(id);
			}

			// BadgeTreeConfig maps a parent ID to its child IDs. CreateNode returns the existing
			// node when the ID was already created, so these links join nodes made in the loop
			// above; a child listed twice under one parent throws in AddChild.
			foreach (var node in BadgeSettings.BadgeTreeConfig)
			{
				var parent   = node.Key;
				var children = node.Value;
				var parentNode = _badgeTree.CreateNode(parent);
				foreach(var child in children)
				{
					var childNode = _badgeTree.CreateNode(child);
					parentNode.AddChild(childNode);
				}
			}
		}

		private void CreateAllFixedBadgeTriggers()
		{
			foreach (var node in BadgeSettings.BadgeTriggerConfig)
			{
				var badgeId = node.Key;
				var trigger = node.Value;
				var badge   = _badgeTree.GetNode(badgeId);
				if (badge == null)
				{
					throw new BadgeTreeNodeNotFoundException(badgeId);
				}

				// Each trigger type needs a constructor taking (BadgeTreeNode, object); fixed
				// triggers get a null context. A missing node or a type that is not a BadgeTrigger
				// throws and stops the rest of login setup.
				var instance = Activator.CreateInstance(trigger, badge, null) as BadgeTrigger;
				if (instance == null)
				{
					throw new BadgeException("Create badge trigger failed: " + trigger.FullName);
				}
				instance.InitialLoad();

				_badgeTriggers.Add(instance);
			}
		}

		private void CreateAllBadgeTreeBuilders()
		{
			foreach(var type in BadgeSettings.BadgeTreeBuilderConfig)
			{
				// Each builder type needs a constructor taking the BadgeTree, and BuildTree runs
				// at once.
				var instance = Activator.CreateInstance(type, _badgeTree) as BadgeTreeBuilder;
				if(instance == null)
				{
					throw new BadgeException("Create badge builder failed: " + type.FullName);
				}
				instance.BuildTree();

				_badgeTreeBuilders.Add(instance);
			}
		}

		private void DestroyAllBadges()
		{
			_badgeTree?.Dispose();
			_badgeTree = null;
		}

		private void DestroyAllBadgeTriggers()
		{
			if (_badgeTriggers == null)
			{
				return;
			}
			foreach (var trigger in _badgeTriggers)
			{
				trigger.Dispose();
			}
			_badgeTriggers.Clear();
		}

		private void DestroyAllBadgeTreeBuilders()
		{
			if(_badgeTreeBuilders == null)
			{
				return;
			}
			foreach(var builder in _badgeTreeBuilders)
			{
				builder.Dispose();
			}
			_badgeTreeBuilders.Clear();
		}

		private void OnBadgeValueChange(string id, int value)
		{
			if (!BadgeIdDef.IsValid(id))
			{
				return;
			}
			// Changes to IDs with no registered listener are dropped.
			if (!_valueChangedEvents.TryGetValue(id, out var changeEvent))
			{
				return;
			}
			changeEvent.Invoke(value);
		}
	}
}
