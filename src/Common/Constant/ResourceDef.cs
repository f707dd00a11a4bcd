/*
 * Maps each listed ResourceType to the file name of its icon sprite in a single static dictionary.
 */
using System.Collections.Generic;

namespace Hotfix.Common.Constant
{
    public static class ResourceDef
    {
        /// <summary>
        /// Activity and CastleExp share ActivityStar.png, so replacing that file changes both
        /// icons. Indexing with a type that is not listed throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<ResourceType, string> ResourceIcons
                = new Dictionary<ResourceType, string>()
                {
                        {ResourceType.Exp, "Experience.png"},
                        {ResourceType.Gold, "Coin.png"},
                        {ResourceType.Diamond, "Diamond.png"},
                        {ResourceType.Power, "Energy.png"},
                        {ResourceType.Worker, "HomeCurrency7.png"},
                        {ResourceType.Key, "Worker.png"},
                        {ResourceType.Activity, "ActivityStar.png"},
                        {ResourceType.CastleExp, "ActivityStar.png"},
                        {ResourceType.MaintainScore,"CopyIcon11.png"},
                        {ResourceType.ActivityPower, "Energy1.png"},
                        {ResourceType.TicketLow, "TicketLow.png"},
                        {ResourceType.TicketMiddle, "TicketMiddle.png"},
                        {ResourceType.TicketHigh, "TicketHigh.png"},
                        {ResourceType.NoAds, "NoAdsIcon.png"},
                        {ResourceType.HeroExp, "HeroIconBar1.png"},
                };
    }
}
