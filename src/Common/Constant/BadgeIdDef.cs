/*
 * String identifiers for badge nodes, grouped as home-screen icons and the windows, tabs and list
 * items beneath them. The same strings key the badge tree and trigger tables in BadgeSettings.
 * IsValid is the single check that separates usable ids from the placeholder values.
 */
namespace Hotfix.Common.Constant
{
    public static class BadgeIdDef
    {
        public const string None = "";
        public const string Root = "Root";
        
        // Home 图标系列
        public const string HomeMailButton = "HomeMailButton";
        public const string HomeOrderButton = "HomeOrderButton";
        public const string HomeShopButton = "HomeShopButton";
        public const string HomePhotoAlbumButton = "HomePhotoAlbumButton";
        public const string HomeActionButton = "HomeActionButton";
        public const string HomeTitleButton = "HomeTitleButton";
        public const string HomeGotoButton = "HomeGotoButton";
        public const string HomeAdPowerIcon = "HomeAdPowerIcon";
        
        // 窗口系列
        public const string MailWindow = "MailWindow";
        public const string PhotoAlbumWindowTab = "PhotoAlbumWindowTab";
        public const string ShopWindowTab = "ShopWindowTab";
        public const string OrderListItem = "OrderListItem";
        public const string ActionShopWindow = "ActionShopWindow";
        public const string ActivityWindow = "ActivityWindow";
        public const string TitleListItem = "TitleListItem";
        public const string HeroWindow = "HeroWindow";
        public const string GotoListItem = "GotoListItem";

        /// <summary>
        /// Returns true only for a non-empty id that is not Root. So IsValid(None), IsValid(null)
        /// and IsValid("Root") all give false, while IsValid(MailWindow) gives true.
        /// </summary>
        public static bool IsValid(string value)
        {
            return !string.IsNullOrEmpty(value) && value != Root;
        }
    }
}
