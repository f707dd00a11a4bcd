namespace Game.Common
{
    /// <summary>
    /// Languages of the game. The value is the index of the language's button in the language
    /// dialog and the number saved in the "languagev1" preference, so the order is fixed.
    /// </summary>
    public enum LanguageType
    {
        English = 0,
        ChineseSimplified = 1,
        ChineseTraditional = 2,
        Arabic = 3,
    }
}
