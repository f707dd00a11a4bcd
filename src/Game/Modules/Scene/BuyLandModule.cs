/*
 * Keeps one LandContext per purchasable island pack, built on activation from PayConf_Islands
 * records joined to the FogConf Fog record of each area. On login, the payed-gift list and the
 * NewLandPack pay record mark which lands are bought. ChangeLandStateByGiftId updates a land after
 * a purchase, bumps the purchase count and announces the bought area. Other code looks lands up by
 * gift id or lists them by scene.
 */
using System;
using System.Collections.Generic;
using Clientproto;
using Game;
using Game.Constant;
using Google.Protobuf.Collections;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Pay;
using UnityEngine;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.FogConf;
using XlsxConvert.Auto.PayConf;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Modules.Scene
{
    public class LandContext
    {
        public LandContext(int giftId, string name, string icon, string prefabPath, int sceneId, int areaId, int payId,
            int price, int diamond)
        {
            GiftId = giftId;
            Name = name;
            Icon = icon;
            PrefabPath = prefabPath;
            SceneId = sceneId;
            AreaId = areaId;
            PayId = payId;
            Price = price;
            Diamond = diamond;
        }

        public readonly int GiftId;
        public readonly string Name;
        public readonly string Icon;
        public readonly string PrefabPath;
        public readonly int SceneId;
        public readonly int AreaId;
        public readonly int PayId;
        public readonly int Price;
        public readonly int Diamond;

        /// <summary>
        /// Raw reward string from the config, parsed on each GetRewards call.
        /// </summary>
        private string _rewards;

        private bool _isBuy;

        public void SetRewards(string rewards)
        {
            _rewards = rewards;
        }

        public bool IsBuy()
        {
            return _isBuy;
        }

        public List<Tuple<int, int>> GetRewards()
        {
            List<Tuple<int, int>> rewards = new();

            // The reward format is "type_count|type_count", so "3_10|5_2" gives (3, 10) and (5,
            // 2). Segments without exactly two parts are skipped.
            if (_rewards != null && !string.IsNullOrWhiteSpace(_rewards))
            {
                try
                {
                    string[] allRewards = _rewards.Split('|');
                    foreach (string reward in allRewards)
                    {
                        string[] rewardArr = reward.Split('_');

                        if (rewardArr.Length == 2)
                        {
                            int type = (int)float.Parse(rewardArr[0], System.Globalization.CultureInfo.InvariantCulture);
                            int count = (int)float.Parse(rewardArr[1], System.Globalization.CultureInfo.InvariantCulture);
                            rewards.Add(new Tuple<int, int>(type, count));
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"LandContext GetRewards fail!{e}");
                }
            }

            return rewards;
        }

        public void SetBuyState(bool state)
        {
            _isBuy = state;
        }
    }

    public class BuyLandModule : ModuleBase
    {
        /// <summary>
        /// Column name used to look up the FogConf record by area id.
        /// </summary>
        private const string Area = "Area";

        private readonly Dictionary<int, LandContext> _landDic = new();
        private PayRecordModule _payRecordModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            // Clearing before the reload keeps a second activation from throwing on duplicate gift
            // ids in Add.
            _landDic.Clear();
            _payRecordModule = GetModule<PayRecordModule>();
            var configReader = Singleton<GameApp>.Instance().GetConfigReader();
            configReader.TraverseAllRecord<PayConf_Islands_Record>(LoadConfig);
        }

        private void LoadData(RepeatedField<PayedGift> payedGifts)
        {
            if (payedGifts == null)
            {
                return;
            }

            foreach (var payedGift in payedGifts)
            {
                if (!_landDic.TryGetValue(payedGift.GiftId, out var land))
                {
                    continue;
                }

                // Shipped both sets and clears the state; gift ids with no configured land are
                // ignored.
                land.SetBuyState(payedGift.Shipped);
            }
        }
        
        private void LoadData(MapField<int, PayRecord> records)
        {
            if (records == null)
            {
                return;
            }
            // Only the NewLandPack record counts; Buys maps gift id to purchase count.
            if (!records.TryGetValue((int)EmShopType.NewLandPack, out PayRecord payRecord))
            {
                return;
            }

            foreach (var kv in payRecord.Buys)
            {
                if ( kv.Value <= 0)
                {
                    continue;
                }
                if (!_landDic.TryGetValue(kv.Key, out var land))
                {
                    continue;
                }
                // This pass only marks lands as bought and never clears them.
                land.SetBuyState(true);
            }
        }

        [Event(EventIdDef.UserLogin)]
        public void OnUserLogin(vFrame.Core.Events.IEvent e)
        {
            if (e.GetContext() is not S2C_Login data)
            {
                return;
            }

            // Payed gifts are applied first, so a land with a positive NewLandPack count ends up
            // bought even if its gift is not shipped.
            LoadData(data.PayedGifts);
            LoadData(data.Records);
        }

        public bool ChangeLandStateByGiftId(int giftId, bool isBuy)
        {
            Logger.Info(LogTagDef.View, "ChangeLandStateByGiftId giftId:{0} is Buy:{1}", giftId, isBuy);
            // An unknown gift id returns false before the purchase count is touched.
            if (!_landDic.TryGetValue(giftId, out var land))
            {
                return false;
            }

            land.SetBuyState(isBuy);

            // The purchase count is incremented whether isBuy is true or false; BuyLand is
            // dispatched only for true.
            _payRecordModule.IncPurchasedCount(EmShopType.NewLandPack, giftId);

            if (isBuy)
            {
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.BuyLand, land.AreaId);
            }
            return true;
        }

        public LandContext GetLandByGiftId(int giftId)
        {
            if (!_landDic.TryGetValue(giftId, out var land))
            {
                return null;
            }

            return land;
        }

        public List<LandContext> GetLandListBySceneId(int sceneId)
        {
            List<LandContext> allLand = new();
            // A linear scan that returns a new list, which is empty when no land belongs to the
            // scene.
            foreach (var land in _landDic.Values)
            {
                if (land.SceneId == sceneId)
                {
                    allLand.Add(land);
                }
            }

            return allLand;
        }

        private void LoadConfig(PayConf_Islands_Record record)
        {
            // The land's prefab path comes from the Fog record of its area. If that record is
            // missing, an error is logged and the land is left out.
            if (!Singleton<GameApp>.Instance().GetConfigReader()
                    .TryGetRecord(Area, record.AreaId, out FogConf_Fog_Record fogRecord))
            {
                Debug.LogError($"BuyLandModule cannot get FogConf by Area {record.AreaId}");
                return;
            }

            var land = new LandContext(record.GiftId, record.Name, record.Icon, fogRecord.Resource,
                record.SceneId, record.AreaId, record.PayId, record.Price, record.Diamond);
            land.SetRewards(record.RewardIcon);
            // Add throws if two island records share a GiftId.
            _landDic.Add(record.GiftId, land);
        }

        private void LoadLandStateByServer(ICollection<PayedGift> gifts)
        {
            // Unlike LoadData, this takes a non-null collection and returns early when it is
            // empty.
            if (gifts.Count == 0)
            {
                return;
            }

            foreach (var gift in gifts)
            {
                if (!_landDic.TryGetValue(gift.GiftId, out var land))
                {
                    continue;
                }

                land.SetBuyState(gift.Shipped);
            }
        }
    }
}
