/*
 * Holds one order slot's state: the recipe in progress, its begin and cool-end times, an item
 * index and the cook interval. UpdateOrders overwrites these fields together and, for a nonzero
 * recipe, refreshes Interval from the recipe config table. GetIntervalByConfig re-reads the table
 * on every call and falls back to the cached Interval when the recipe has no record.
 */
using Game.Core.Configs;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.OrderConf;

namespace Hotfix.Game.Modules.Order
{
    public class OrderDetails
    {
        public int Id;
        public ulong ItemIndex;
        public int Recipe;
        public long BeginTime;
        public int Interval;
        public long CoolEndTime;
        public int DropLeftTimes;
        /// <summary>
        /// Resolved once per instance when it is constructed, so the game app singleton must
        /// already hold a config reader before any OrderDetails is created.
        /// </summary>
        private readonly IConfigReader _configReader = Singleton<global::Game.GameApp>.Instance().GetConfigReader();

        public OrderDetails(int id)
        {
            Id = id;
        }
        public void UpdateOrders(int recipe, long beginTime, long coolTime, ulong npc = 0)
        {
            Recipe = recipe;
            BeginTime = beginTime;
            CoolEndTime = coolTime;
            ItemIndex = npc;
            // A recipe of 0 skips the lookup, so Interval keeps whatever value it held before.
            if (recipe == 0)
            {
                return;
            }
            _configReader.TryGetRecord<OrderConf_Recipe_Record>(nameof(OrderConf_Recipe_Record.Id), recipe, out var tb);
            if (tb == null)
            {
                vFrame.Core.Loggers.Logger.Error(global::Game.Constant.LogTagDef.Config,
                    "This Food Not Config,Order Error！！ OrderId:{0}", recipe);
                return;
            }
            Interval = tb.CookTime;
        }

        public int GetIntervalByConfig()
        {
            _configReader.TryGetRecord<OrderConf_Recipe_Record>(nameof(OrderConf_Recipe_Record.Id), Recipe, out var tb);
            if (tb == null)
            {
                return Interval;
            }
            return tb.CookTime;
        }
    }
}
