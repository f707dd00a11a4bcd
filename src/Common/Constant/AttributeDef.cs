namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Hero attributes.
    /// </summary>
    public static class AttributeDef
    {
        /// <summary>
        /// Attribute ids as NpcPropertyType numbers them.
        /// </summary>
        public static class AttributeId
        {
            public const int Cook = (int)NpcPropertyType.Cooking;
        }
    }
}
