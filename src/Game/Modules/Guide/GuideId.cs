/*
 * String ids naming the UI elements and scene objects that the guide points at or looks up. Code
 * compares against the string values, not the constant names.
 */
namespace Hotfix.Game.Modules.Guide
{
    public class GuideId
    {
        public const string TaskItem              = "TaskItem";
        public const string TaskFindButton        = "TaskFindButton";
        public const string ButtonShop            = "ButtonShop";
        public const string TabButtonSpecial      = "TabButtonSpecial";
        public const string ButtonHero            = "ButtonHero";
        /// <summary>
        /// The name and the value differ; lookups must use "ButtonHeroAddExp".
        /// </summary>
        public const string ButtonAddExp          = "ButtonHeroAddExp";
        public const string ExpItemFirst          = "ExpItemFirst";
        public const string CloseLevelButton      = "CloseLevelButton";
        /// <summary>
        /// The trailing underscore is part of the value, unlike most ids here.
        /// </summary>
        public const string ShopItemButton        = "ShopItemButton_";

        public const string HeroLevelUpCloseButton = "HeroLevelUpCloseButton";
        public const string HeroTipsButton         = "HeroTipsButton";
        public const string HeroTipsRule           = "HeroTipsRule";
        public const string HeroAttributeContent   = "HeroAttributeContent";
        //主页需要指向的任务文字对象
        public const string HomeGoToButton = "HomeGoToButton";
        //场景物品的返回跳转
        public const string SceneItemGoToButton   = "SceneItemGoToButton_";
        //开箱
        public const string OpenBoxButton = "OpenBoxButton";
        //成为领地商人
        public const string IsLandShopButton = "IsLandShopButton";
        //维修
        public const string MaintainButton = "MaintainButton";

    }
}
