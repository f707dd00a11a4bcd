/*
 * Three static tables configure badges by BadgeIdDef id: links from a parent node to its child
 * nodes, a trigger type attached to a single id, and an ordered list of tree builder types. All
 * three store Type objects or strings, never instances.
 */
using System;
using System.Collections.Generic;
using Hotfix.Game.Modules.Badge.Triggers;
using Hotfix.Game.Modules.Badge.TreeBuilders;

namespace Hotfix.Common.Constant
{
    public static class BadgeSettings
    {
        /// <summary>
        /// Maps each home-screen parent id to its child ids. Every entry shown has exactly one
        /// child, though the array allows several. Readonly fixes the field, not the contents, so
        /// entries can still change at runtime.
        /// </summary>
        public static readonly Dictionary<string, string[]> BadgeTreeConfig = new Dictionary<string, string[]>
        {
            {BadgeIdDef.HomeMailButton, new []{BadgeIdDef.MailWindow}},
            {BadgeIdDef.HomePhotoAlbumButton, new []{BadgeIdDef.PhotoAlbumWindowTab}},
            {BadgeIdDef.HomeOrderButton, new []{BadgeIdDef.OrderListItem}},
            {BadgeIdDef.HomeShopButton, new []{BadgeIdDef.ShopWindowTab}},
            {BadgeIdDef.HomeActionButton, new []{BadgeIdDef.ActionShopWindow}},
            {BadgeIdDef.HomeTitleButton, new []{BadgeIdDef.TitleListItem}},
            {BadgeIdDef.HomeGotoButton, new [] {BadgeIdDef.GotoListItem}}
        };

        /// <summary>
        /// Trigger ids need not appear in the tree table; HeroWindow and HomeAdPowerIcon, for
        /// example, are keys only here.
        /// </summary>
        public static readonly Dictionary<string, Type> BadgeTriggerConfig = new Dictionary<string, Type>
        {
            {BadgeIdDef.MailWindow, typeof(BadgeMailListItemTrigger)},
            {BadgeIdDef.ActionShopWindow, typeof(BadgeActionShopTrigger)},
            {BadgeIdDef.HeroWindow, typeof(BadgeHeroListItemTrigger)},
            {BadgeIdDef.HomeAdPowerIcon, typeof(BadgeAdPowerTrigger)}
        };

        public static readonly List<Type> BadgeTreeBuilderConfig = new List<Type>
        {
            typeof(BTPhotoAlbumTabBuilder),
            typeof(BTShopTabBuilder),
            typeof(BTOrderListItemBuilder),
            typeof(BTActivityWindowBuilder),
            typeof(BTTitleTabBuilder),
            typeof(BTGotoTabBuilder)
        };
    }
}
