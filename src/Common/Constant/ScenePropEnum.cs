namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Scene property keys, cast to int: the numbers of EntityDef.ScenePropertyType.
    /// </summary>
    public enum ScenePropEnum
    {
        Level = (int)EntityDef.ScenePropertyType.Level,
    }
}
