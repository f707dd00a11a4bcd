/*
 * Travel UI definitions: scene kinds numbered from 1, texture and material paths for the travel
 * view, and a button state enum.
 */
namespace Hotfix.Game.UI.Travel;

public enum TravelSceneType
{
    Main = 1,
    Mystery = 2,
    ParadiseBay = 3,
    Activity = 4,
}

public static class TravelImagePath
{
    public const string LockedButtonPath =
        "Assets/Bundles/UI/UICommon/Buttons/Texures/CopyBtn2.png";
    
    public const string ProceedButtonPath =
        "Assets/Bundles/UI/UICommon/Buttons/Texures/CopyBtn4.png";

    public const string LearnMoreButtonPath =
        "Assets/Bundles/UI/UICommon/Buttons/Texures/CopyBtn1.png";
    
    public const string BoxImagePath =
        "Assets/Bundles/UI/UIView/Travel/Textures/TravelIcon1.png";
    
    public const string EnergyImagePath =
        "Assets/Bundles/UI/UIView/Travel/Textures/TravelIcon2.png";

    public const string GrayMaterial = "Assets/Bundles/UI/UIView/Travel/Materials/TravelGray.mat";

    public const string NormalMaterial = "Assets/Bundles/UI/UIView/Travel/Materials/TravelNormal.mat";
}

/// <summary>
/// Locked is 0, Proceed is 1 and LearnMore is 2; each has a matching button path in
/// TravelImagePath.
/// </summary>
public enum TravelState
{
    Locked,
    Proceed,
    LearnMore
}
