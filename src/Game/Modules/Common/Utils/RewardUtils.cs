/*
 * Turns a reward string such as "type_amount_id|type_amount_id" into granted player and scene
 * resources plus goods bubbles. TravelRewards lazily splits the string and hands each entry to
 * ParseItemString. TravelAndCollectRewards drains that sequence into one total per resource kind
 * and a flat list of goods ids, and throws on an unknown type before anything is granted. Three
 * entry points then apply the totals: AddRewardsV1 spawns goods in the scene, AddRewardsV2 spawns
 * them at a given UI position and announces the bubble, and AddRewardsV3 grants the resource
 * totals and raises one effect event tied to an entity. Module calls resolve the current module
 * each time through GetModule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using vFrame.Core.Singletons;
using Game.Constant;

namespace Hotfix.Game.Modules.Common.Utils
{
  /// <summary>
  /// Static and stateless; it must stay a static non-generic class because it also hosts the
  /// extension method GetResourceTypeByRewardType.
  /// </summary>
  public static class RewardUtils
  {
    /// <summary>
    /// 增加奖励(不需要弹窗)
    /// </summary>
    public static List<RewardReceivedData> AddRewardsV1(string rewardStr)
    {
      // Parsing and summing finish before the first grant below, so a malformed or unknown entry
      // throws with no resource added and no bubble created.
      TravelAndCollectRewards(rewardStr, out var amountDiamond, out var amountGold, out var amountPower,
        out var amountActivityPower, out var amountTicketLow, out var amountTicketMiddle, out var amountTicketHigh, out var goodsIds);

      // Entries are appended in a fixed order (diamond, gold, power, activity power, the three
      // tickets, then goods), one per kind with a positive total, whatever their order in the
      // string.
      var result = new List<RewardReceivedData>();
      // Only positive totals are granted; a kind whose entries sum to zero or below is skipped
      // entirely, e.g. Diamond amounts 5 and -5 together add nothing.
      if (amountDiamond > 0)
      {
        GetModule<PlayerModule>().AddPlayerResources(ResourceType.Diamond, amountDiamond);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.Diamond, ResourceDeltaValue = amountDiamond};
        result.Add(data);
      }

      if (amountGold > 0)
      {
        GetModule<PlayerModule>().AddPlayerResources(ResourceType.Gold, amountGold);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.Gold, ResourceDeltaValue = amountGold};
        result.Add(data);
      }

      if (amountPower > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.Power, amountPower);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.Power, ResourceDeltaValue = amountPower};
        result.Add(data);
      }

      if (amountActivityPower > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.ActivityPower, amountActivityPower);
        var data = new RewardReceivedData()
          {RewardType = RewardTypeDef.ActivityPower, ResourceDeltaValue = amountActivityPower};
        result.Add(data);
      }

      if (amountTicketLow > 0)
      {
        // Unlike the four resources above, the tickets in this method pass the extra 1000
        // argument, the same value AddRewardsV2 passes for every kind.
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketLow, amountTicketLow, 1000);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.TicketLow, ResourceDeltaValue = amountTicketLow};
        result.Add(data);
      }
      if (amountTicketMiddle > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketMiddle, amountTicketMiddle, 1000);
        var data = new RewardReceivedData()
          {RewardType = RewardTypeDef.TicketMiddle, ResourceDeltaValue = amountTicketMiddle};
        result.Add(data);
      }
      if (amountTicketHigh > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketHigh, amountTicketHigh, 1000);
        var data = new RewardReceivedData()
          {RewardType = RewardTypeDef.TicketHigh, ResourceDeltaValue = amountTicketHigh};
        result.Add(data);
      }

      // All goods ids, duplicates included, go into a single bubble, so the result holds at most
      // one Goods entry, and it carries a BubbleId rather than a ResourceDeltaValue.
      if (goodsIds.Count > 0)
      {
        // The spawn point comes from UILevel's screen-center lookup for the "Object" key, not from
        // a caller-supplied position.
        var spawnPos = global::Hotfix.Common.Constant.UIDef.UILevel.GetLocalPositionByScreenCenter("Object");
        var bubbleId = GetModule<BubbleModule>().CreateBubbleToScene(goodsIds, spawnPos);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.Goods, BubbleId = bubbleId};
        result.Add(data);
      }

      return result;
    }

    /// <summary>
    /// 增加奖励(要求弹窗)
    /// </summary>
    public static List<RewardReceivedData> AddRewardsV2(string rewardStr, Vector3 position)
    {
      // Same parse-then-grant order as AddRewardsV1: an invalid string throws before anything is
      // granted.
      TravelAndCollectRewards(rewardStr, out var amountDiamond, out var amountGold, out var amountPower,
        out var amountActivityPower, out var amountTicketLow, out var amountTicketMiddle, out var amountTicketHigh, out var goodsIds);

      var result = new List<RewardReceivedData>();
      if (amountDiamond > 0)
      {
        // Here every resource kind, not only the tickets, is granted with the extra 1000 argument.
        GetModule<PlayerModule>().AddPlayerResources(ResourceType.Diamond, amountDiamond, 1000);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.Diamond, ResourceDeltaValue = amountDiamond};
        result.Add(data);
      }

      if (amountGold > 0)
      {
        GetModule<PlayerModule>().AddPlayerResources(ResourceType.Gold, amountGold, 1000);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.Gold, ResourceDeltaValue = amountGold};
        result.Add(data);
      }

      if (amountPower > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.Power, amountPower, 1000);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.Power, ResourceDeltaValue = amountPower};
        result.Add(data);
      }

      if (amountActivityPower > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.ActivityPower, amountActivityPower, 1000);
        var data = new RewardReceivedData()
          {RewardType = RewardTypeDef.ActivityPower, ResourceDeltaValue = amountActivityPower};
        result.Add(data);
      }

      if (amountTicketLow > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketLow, amountTicketLow, 1000);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.TicketLow, ResourceDeltaValue = amountTicketLow};
        result.Add(data);
      }
      if (amountTicketMiddle > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketMiddle, amountTicketMiddle, 1000);
        var data = new RewardReceivedData()
          {RewardType = RewardTypeDef.TicketMiddle, ResourceDeltaValue = amountTicketMiddle};
        result.Add(data);
      }
      if (amountTicketHigh > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketHigh, amountTicketHigh, 1000);
        var data = new RewardReceivedData()
          {RewardType = RewardTypeDef.TicketHigh, ResourceDeltaValue = amountTicketHigh};
        result.Add(data);
      }

      if (goodsIds.Count > 0)
      {
        // The goods bubble is created in the UI at the caller's position, with -1 as its third
        // argument.
        var bubbleId = GetModule<BubbleModule>().CreateBubbleToUI(goodsIds, position, -1);

        // The event carries the id just returned by CreateBubbleToUI, so it has to follow that
        // call; it fires only when the string contained goods.
        Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CreateShippingBubble, bubbleId);
        var data = new RewardReceivedData() {RewardType = RewardTypeDef.Goods, BubbleId = bubbleId};
        result.Add(data);
      }

      return result;
    }

    /// <summary>
    /// Returns nothing; the granted resources are reported through a single ResourceAddEffect event
    /// tagged with entityId.
    /// </summary>
    public static void AddRewardsV3(string rewardStr, ulong entityId)
    {
      TravelAndCollectRewards(rewardStr, out var amountDiamond, out var amountGold, out var amountPower,
        out var amountActivityPower, out var amountTicketLow, out var amountTicketMiddle, out var amountTicketHigh, out var goodsIds);

      // Collects one ResourceAddContext per granted kind, each with the same entityId and a
      // one-element ResourcesContext list; e.g. diamond 10 and gold 5 yield two contexts.
      var eventContext = new ResourceAddEventContext(0);
      if (amountDiamond > 0)
      {
        GetModule<PlayerModule>().AddPlayerResources(ResourceType.Diamond, amountDiamond);
        eventContext.ResourceAddContexts.Add(new ResourceAddContext(entityId, new List<ResourcesContext>() 
        {
          new ResourcesContext(ResourceType.Diamond, amountDiamond)
        }));
      }

      if (amountGold > 0)
      {
        GetModule<PlayerModule>().AddPlayerResources(ResourceType.Gold, amountGold);
        eventContext.ResourceAddContexts.Add(new ResourceAddContext(entityId, new List<ResourcesContext>() 
        {
          new ResourcesContext(ResourceType.Gold, amountGold)

        }));
      }

      if (amountPower > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.Power, amountPower);
        eventContext.ResourceAddContexts.Add(new ResourceAddContext(entityId, new List<ResourcesContext>() 
        {
          new ResourcesContext(ResourceType.Power, amountPower)

        }));
      }

      if (amountActivityPower > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.ActivityPower, amountActivityPower);
        eventContext.ResourceAddContexts.Add(new ResourceAddContext(entityId, new List<ResourcesContext>() 
        {
          new ResourcesContext(ResourceType.ActivityPower, amountActivityPower)

        }));
      }

      if (amountTicketLow > 0)
      {
        // The tickets here are granted without the 1000 argument, unlike in the other two Add
        // methods.
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketLow, amountTicketLow);
        eventContext.ResourceAddContexts.Add(new ResourceAddContext(entityId, new List<ResourcesContext>() 
        {
          new ResourcesContext(ResourceType.TicketLow, amountTicketLow)

        }));
      }
      if (amountTicketMiddle > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketMiddle, amountTicketMiddle);
        eventContext.ResourceAddContexts.Add(new ResourceAddContext(entityId, new List<ResourcesContext>() 
        {
          new ResourcesContext(ResourceType.TicketMiddle, amountTicketMiddle)

        }));
      }
      if (amountTicketHigh > 0)
      {
        GetModule<SceneModule>().AddSceneResources(ResourceType.TicketHigh, amountTicketHigh);

        eventContext.ResourceAddContexts.Add(new ResourceAddContext(entityId, new List<ResourcesContext>() 
        {
          new ResourcesContext(ResourceType.TicketHigh, amountTicketHigh)

        }));
      }

      // The event is skipped when no resource kind had a positive total, so an empty or goods-only
      // string raises nothing.
      if (eventContext.ResourceAddContexts.Count > 0)
      {
        Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ResourceAddEffect, eventContext);
      }
    }

    /// <summary>
    /// 从奖励字符串中解析出每种类型奖励的数量和物品 ID
    /// </summary>
    private static void TravelAndCollectRewards(string rewardStr, out int diamond, out int gold, out int power,
      out int activityPower, out int ticketLow, out int ticketMiddle, out int ticketHigh, out List<int> goodsIds)
    {
      // 初始化各类奖励数量和物品 ID 列表
      diamond = 0;
      gold = 0;
      power = 0;
      activityPower = 0;
      ticketLow = 0;
      ticketMiddle = 0;
      ticketHigh = 0;
      goodsIds = new List<int>();

      // 遍历奖励字符串中的每个奖励字符串
      foreach (var (rewardType, amount, id) in TravelRewards(rewardStr))
      {
        // Totals accumulate across entries, so repeated types add up: two Gold entries of 30 and
        // 20 give gold = 50.
        switch (rewardType)
        {
          case (int) RewardTypeDef.Diamond:
            diamond += amount;
            break;

          case (int) RewardTypeDef.Gold:
            gold += amount;
            break;

          case (int) RewardTypeDef.Power:
            power += amount;
            break;

          case (int) RewardTypeDef.Goods:
            // Goods expand by amount: an entry with amount 3 and id 7 adds 7, 7, 7. Amount 0 adds
            // nothing, and a negative amount makes Enumerable.Repeat throw
            // ArgumentOutOfRangeException.
            goodsIds.AddRange(Enumerable.Repeat(id, amount));
            break;

          case (int) RewardTypeDef.ActivityPower:
            activityPower += amount;
            break;

          case (int) RewardTypeDef.TicketLow:
            ticketLow += amount;
            break;

          case (int) RewardTypeDef.TicketMiddle:
            ticketMiddle += amount;
            break;

          case (int) RewardTypeDef.TicketHigh:
            ticketHigh += amount;
            break;

          default:
            // Any type outside the eight handled ones aborts the whole parse. Because the outs are
            // only totals, nothing has been granted yet when this throws.
            throw new ArgumentException("Unhandled reward type: " + rewardType);
        }
      }
    }

    /// <summary>
    /// 解析奖励字符串，返回每个奖励字符串中的类型、数量和物品 ID（作为迭代器）
    /// </summary>
    public static IEnumerable<(int rewardType, int amount, int id)> TravelRewards(string rewardStr)
    {
      // 以"|"为分隔符，将奖励字符串分割为数组
      var rewardStrList = rewardStr.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);

      // 遍历组数组中的每个奖励字符串
      foreach (var rewardStrItem in rewardStrList)
      {
        // 解析每个奖励字符串，返回奖励类型、数量和物品 ID
        ParseItemString(rewardStrItem, out var rewardType, out var amount, out var id);
        // As an iterator, this method splits and parses only while the caller enumerates, so a
        // null rewardStr or a bad field throws then, not at the call. Each entry is parsed just
        // before it is yielded, so entries ahead of a bad one have already been produced.
        // Consecutive or trailing '|' add no entries because empty pieces are removed, and an
        // empty string yields nothing.
        yield return (rewardType, amount, id);
      }
    }

    /// <summary>
    /// 解析字符串化的物品(用下划线(_)分割的多个字段)
    /// </summary>
    public static void ParseItemString(string data, out int type, out int num, out int id)
    {
      // Missing trailing fields stay 0: "3_5" gives type 3, num 5, id 0, and "3" gives type 3 with
      // num and id 0.
      var parts = data.Split('_');
      type = 0;
      num = 0;
      id = 0;
      
      if (parts.Length != 0)
      {
        // Each field goes through float parsing and an int cast, so "5.9" becomes 5 (truncation
        // toward zero) and "1e2" becomes 100. An empty or non-numeric field, as in "3__7", makes
        // float.Parse throw FormatException. Invariant culture keeps "." as the decimal separator
        // whatever the device locale.
        type = (int) float.Parse(parts[0], CultureInfo.InvariantCulture);
      }

      if (parts.Length > 1)
      {
        num = (int) float.Parse(parts[1], CultureInfo.InvariantCulture);
      }

      // Fields after the third are ignored, so "3_5_7_9" parses like "3_5_7".
      if (parts.Length > 2)
      {
        id = (int) float.Parse(parts[2], CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Looks the module up on every call through the HotfixApp singleton's module manager; nothing
    /// is cached here.
    /// </summary>
    private static T GetModule<T>() where T : ModuleBase => global::Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<T>();

    /// <summary>
    /// Maps the seven countable reward kinds one-to-one onto ResourceType; Goods and any unlisted
    /// value fall through to ResourceType.None.
    /// </summary>
    public static ResourceType GetResourceTypeByRewardType(this RewardTypeDef rewardType)
    {
      switch (rewardType)
      {
        case RewardTypeDef.Diamond: return ResourceType.Diamond;
        case RewardTypeDef.Gold: return ResourceType.Gold;
        case RewardTypeDef.Power: return ResourceType.Power;
        case RewardTypeDef.ActivityPower: return ResourceType.ActivityPower;
        case RewardTypeDef.TicketLow: return ResourceType.TicketLow;
        case RewardTypeDef.TicketMiddle: return ResourceType.TicketMiddle;
        case RewardTypeDef.TicketHigh: return ResourceType.TicketHigh;
      }

      return ResourceType.None; // 对于没有匹配的类型，返回 None
    }
  }
}
