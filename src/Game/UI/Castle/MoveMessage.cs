/*
 * Carries the data PalaceMoveControl reads on open: the goods being moved, its world start
 * position and the target entity id.
 */
using Hotfix.Game.Entities;
using UnityEngine;

namespace Hotfix.Game.UI.Castle
{
    public class MoveMessage
    {
        public GoodsEntity GoodsEntity;
        public Vector3 Pos;
        public ulong TargetEntityId;

        public MoveMessage(GoodsEntity entity, Vector3 pos, ulong targetEntityId)
        {
            GoodsEntity = entity;
            Pos = pos;
            TargetEntityId = targetEntityId;
        }
    }
}
