namespace Hotfix.Game.UI.Guide
{
    /// <summary>
    /// Booleans of the guide tables, cast to int.
    /// </summary>
    public enum BoolValue
    {
        False = 0,
        True = 1,
    }
}
