/*
 * Goods entry pairing a goods config record with int state and reward values and its photo album
 * type.
 */
using XlsxConvert.Auto.GoodsConf;

namespace Hotfix.Game.Modules.PhotoAlbum
{
    public struct GoodsInfo
    {
        public  GoodsConf_Goods_Record Config;
        public  int State;
        public int Reward ;
        public  PhotoAlbumModule.PhotoAlbumType AlbumType ;
    }
}
