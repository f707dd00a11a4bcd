namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys: imgId is the goods id, from which the image path is made.
    /// </summary>
    public static class GoodsDataName
    {
        public const int imgId = GoodsProperty.ID;
    }
}
