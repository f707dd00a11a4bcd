using Clientproto;

namespace Hotfix.Game.Modules.Player
{
    /// <summary>
    /// Protocol command ids.
    /// </summary>
    public static class MsgDef
    {
        /// <summary>
        /// Command ids of the player data upload.
        /// </summary>
        public static class MsgID
        {
            public const ID SetDataReq = ID.SetDataReq;
        }
    }
}
