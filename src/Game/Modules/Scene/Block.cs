/*
 * Represents one tile of a scene grid, built either from a fog tile config record or from server
 * block data, and placed at (PosX, PosY) under its area.
 */
using Clientproto;

using UnityEngine;
using XlsxConvert.Auto.FogConf;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 场景地砖
    /// </summary>
    public class Block
    {
        public readonly int AreaId;
        public readonly Vector2Int Coords;
        public readonly int InitialGoodsId;
        public BlockState State;

        public Block(FogConf_Tile_Record record)
        {
            AreaId = record.Area;
            Coords = new Vector2Int(record.PosX, record.PosY);
            InitialGoodsId = record.InitialItem;
            State = (BlockState)record.State;
        }

        /// <summary>
        /// Server data carries no initial goods, so InitialGoodsId stays 0 for these tiles.
        /// </summary>
        public Block(Clientproto.Block block)
        {
            AreaId = block.AreaId;
            Coords = new Vector2Int(block.Pos.PosX, block.Pos.PosY);
            State = (BlockState)block.State;
        }
    }
}
