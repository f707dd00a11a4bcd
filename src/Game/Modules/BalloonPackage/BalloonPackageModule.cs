/*
 * Tracks the balloon packages placed in the scene, keyed by goods id, and handles buying them.
 * Adding or removing a package dispatches BalloonPackageAdd or BalloonPackageRemove with the goods
 * id so listeners can update the scene. BuyPackage charges gold while a currency converter
 * activity is valid and gems otherwise. It then delivers the goods either straight onto the map or
 * as a bubble through BubbleModule. The modules it calls are fetched in OnActivate, so buying
 * depends on activation having run.
 */
using Google.Protobuf.Collections;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using System.Collections.Generic;
using Clientproto;
using Game.Constant;
using UnityEngine;


namespace Hotfix.Game.Modules.BalloonPackage
{
    public class BalloonPackageMessage
    {
        //气球包ID
        public int GoodsId;

        public Vector2Int Location;

        public BalloonPackageMessage(int goodsId, Vector2Int location)
        {
            GoodsId = goodsId;
            Location = location;
        }
    }

    public class BalloonPackageModule : ModuleBase
    {
        //气球包集
        private readonly Dictionary<int, BalloonPackageMessage> _packages = new Dictionary<int, BalloonPackageMessage>();
        //--------------Module
        private PlayerModule _playerModule;
        private GoodsModule _goodsModule;
        private ActivityModule _actModule;
        private BubbleModule _bubbleModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            _playerModule = GetModule<PlayerModule>();
            _goodsModule = GetModule<GoodsModule>();
            _actModule = GetModule<ActivityModule>();
            _bubbleModule = GetModule<BubbleModule>();
        }

        /// <summary>
        /// The key is the package's goods id, so ballId must be a goods id; returns null when no
        /// such package is placed.
        /// </summary>
        public BalloonPackageMessage GetBallPackage(int ballId)
        {
            return _packages.TryGetValue(ballId, out var package) ? package : null;
        }

        /// <summary>
        /// 添加气球包
        /// </summary>
        public void AddPackageToScene(int goodsId, Vector2Int location)
        {
            // A package already present keeps its original location, and no add event is sent.
            if (_packages.ContainsKey(goodsId))
            {
                return;
            }

            var balloonPackage = new BalloonPackageMessage(goodsId, location);
            _packages.Add(goodsId, balloonPackage);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent((int) EventIdDef.BalloonPackageAdd, goodsId);
        }

        /// <summary>
        /// The remove event is sent even when no package with this id was held.
        /// </summary>
        public void RemoveScenePackage(int goodsId)
        {
            _packages.Remove(goodsId);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent((int) EventIdDef.BalloonPackageRemove, goodsId);
        }

        /// <summary>
        /// 玩家购买场景内气球包
        /// </summary>
        /// <param name="goodsId">气球包物品Id</param>
        /// <param name="location">掉落物品的位置</param>
        /// <param name="isCreateBubble">掉落方式,true:UI界面上生成泡泡,false:直接加入场景</param>
        public bool BuyPackage(int goodsId, Vector2Int location, bool isCreateBubble)
        {
            if (!_packages.TryGetValue(goodsId, out var _))
            {
                return false;
            }

            // E.g. BuyQuantity 5 costs 5 gems normally, or 5 × DiamondToCoinNum gold while the
            // converter activity is valid.
            var buyQuantity = GoodsUtils.GetGoodsConfig(goodsId).BuyQuantity;
            var isGoldType = _actModule.HasValidActivity(ActivityType.CurrencyConverter, false);
            buyQuantity *= isGoldType ? ActivityModule.DiamondToCoinNum : 1;

            if (isGoldType && _playerModule.Gold < buyQuantity)
            {
                return false;
            }

            if (!isGoldType && _playerModule.Diamond < buyQuantity)
            {
                return false;
            }

            // When a bubble is created, the location argument is not used; the bubble appears at
            // the screen centre.
            if (!isCreateBubble)
            {
                _goodsModule.AddSingleGoods(goodsId, location);
            }
            else
            {
                _bubbleModule.CreateBubbleToScene(new[] {goodsId}, UIDef.UILevel.GetLocalPositionByScreenCenter("Object"));
            }

            // Payment is taken after the goods are delivered. The package stays in _packages, and
            // removing it is left to RemoveScenePackage.
            _playerModule.SubtractionPlayerResources(isGoldType ? ResourceType.Gold : ResourceType.Gem, buyQuantity);
            return true;
        }

        public bool IsCheckBuy(int ballId)
        {
            if (_packages.TryGetValue(ballId, out var _))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
