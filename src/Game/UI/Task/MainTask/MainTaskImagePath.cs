
/*
 * Asset paths for the main task view: coin, diamond and experience icons from the shared texture
 * folder, plus normal and gray materials for the task panel.
 */
namespace Hotfix.Game.UI.Task.MainTask;

public static class MainTaskImagePath
{
    public const string CoinPath = 
        "Assets/Bundles/UI/UICommon/Textures/Coin.png";
    public const string DiamondPath = 
        "Assets/Bundles/UI/UICommon/Textures/Diamond.png";
    public const string ExpPath = 
        "Assets/Bundles/UI/UICommon/Textures/Experience.png";
    public const string NormalMaterial =
        "Assets/Bundles/UI/UIView/Task/MainTask/Materials/Normal.mat";
    public const string GrayMaterial =
        "Assets/Bundles/UI/UIView/Task/MainTask/Materials/Gray.mat";
}
