/*
 * Builds the diamond recharge shop list from PayConf_DiamondShop records when the game is entered
 * and rebuilds it when the language changes. Recharge sends one item through PayModule's purchase
 * flow and, on success, dispatches ShowRechargeEffect with that item.
 */
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Pay.Shipping;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using XlsxConvert.Auto.PayConf;

namespace Hotfix.Game.Modules.RechargeShop
{
    public class RechargeShopItemObj
    {
        public readonly string Path;
        public readonly int ShopId;
        public readonly int PayId;
        public string LabelPath;
        public readonly string NameLocalizeId;
        public string TextLocalizeId;
        public readonly int CostNum;
        public readonly Dictionary<RechargeAwardType, List<int>> ShopDic;
        public Transform BtnTransform;

        public RechargeShopItemObj(int shopId, int payId, string itemName, string iconPath, int costNum,
            string reward, string label, string txt)
        {
            ShopId = shopId;
            PayId = payId;
            NameLocalizeId = itemName;
            // Icon and label file names are joined onto the shop's texture folder, so the config
            // stores only names relative to it.
            Path = PathUtils.Combine("Assets/Bundles/UI/UIView/RechargeShop/Textures/", iconPath);
            CostNum = costNum;
            ShopDic = new Dictionary<RechargeAwardType, List<int>>();
            LabelPath = PathUtils.Combine("Assets/Bundles/UI/UIView/RechargeShop/Textures/", label);
            TextLocalizeId = txt;
            // The reward string has the form "type_count|type_count". For "1_100|1_50|2_3", type 1
            // maps to [100, 50] and type 2 maps to [3]. Each segment needs a second part and an
            // empty string fails to parse.
            string[] splitIndex = reward.Split('|');
            foreach (var item in splitIndex)
            {
                string[] pair = item.Split('_');
                // Values are parsed as invariant-culture floats, then truncated, so "1.0" and
                // "1.9" both give type 1.
                var rewardType = (RechargeAwardType)(int)float.Parse(pair[0], System.Globalization.CultureInfo.InvariantCulture);
                if (!ShopDic.ContainsKey(rewardType))
                {
                    ShopDic.Add(rewardType, new List<int>());
                }

                int rewardNum = (int)float.Parse(pair[1], System.Globalization.CultureInfo.InvariantCulture);
                ShopDic[rewardType].Add(rewardNum);
            }
        }
    }

    public class RechargeShopModule : ModuleBase
    {
        /// <summary>
        /// Only the Diamond key exists, so lookups for any other shop type throw.
        /// </summary>
        public readonly Dictionary<RechargeShopType, List<RechargeShopItemObj>> RechargeShopDic = new()
        {
            { RechargeShopType.Diamond, new List<RechargeShopItemObj>() },
        };

        /// <summary>
        /// Item of the latest Recharge call, stored before the await so RechargeSuccess can read it
        /// after the purchase completes.
        /// </summary>
        private RechargeShopItemObj _curRequireObj;

        private void RemoveAllShopItem()
        {
            foreach (var shopType in RechargeShopDic)
            {
                shopType.Value.Clear();
            }
        }
        
        [Hotfix.Engine.Base.Components.Event(EventIdDef.GameLanguageChange)]
        public void LanguageChange(IEvent e)
        {
             // Clears first so the reload does not append duplicates; it rebuilds the list the
             // same way as InitNormal.
             RemoveAllShopItem();
             Singleton<GameApp>.Instance().GetConfigReader().TraverseAllRecord<PayConf_DiamondShop_Record>(s =>
             {
                 var item = new RechargeShopItemObj(s.GiftId, s.PayId, s.Name, s.Icon, s.Price, s.Reward, s.Label, s.Txt);
                 RechargeShopDic[RechargeShopType.Diamond].Add(item);
             });
        }
        

        [Hotfix.Engine.Base.Components.Event(EventIdDef.EnterGameAfter)]
        public void LoadRechargeShopInfoEvent(IEvent e)
        {
            LoadRechargeShopInfo();
        }

        private void LoadRechargeShopInfo()
        {
            InitNormal();
        }

        private void InitNormal()
        {
            RemoveAllShopItem();
            Singleton<GameApp>.Instance().GetConfigReader().TraverseAllRecord<PayConf_DiamondShop_Record>(s =>
            {
                var item = new RechargeShopItemObj(s.GiftId, s.PayId, s.Name, s.Icon, s.Price, s.Reward, s.Label, s.Txt);
                RechargeShopDic[RechargeShopType.Diamond].Add(item);
            });
        }

        public async UniTask<bool> Recharge(RechargeShopItemObj item)
        {
            _curRequireObj = item;
            // A false result from the purchase returns false without dispatching the effect.
            if (!await GetModule<PayModule>().Purchase(EmShopType.Diamond, item.ShopId, ShippingExtraData.ToDefaultUI))
            {
                return false;
            }

            RechargeSuccess();
            return true;
        }

        private void RechargeSuccess()
        {
            Singleton<GameApp>.Instance().GetEventDispatcher()
                .DispatchEvent(EventIdDef.ShowRechargeEffect, _curRequireObj);
        }
    }
}
