/*
 * Holds mutable card data: card ints, a status, an int-to-int map of opened cards and a continue
 * time.
 */
using System.Collections.Generic;
using Clientproto;

namespace Hotfix.Game.Modules.ManualShop
{
    public class ScratcherCard
    {
        public readonly List<int> CardList = new List<int>();
        public EmActionShopCardStatus Status;
        public readonly Dictionary<int, int> OpenCard = new Dictionary<int, int>();
        public long ContinueTime;
    }
}
