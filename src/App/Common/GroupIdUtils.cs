using UnityEngine;

namespace Game.Common
{
    public static class GroupIdUtils
    {
        private const uint GroupCount = 100;

        /// <summary>
        /// The device's test group sent with every login: a number in [0, 100) that stays the
        /// same for one device (a stable hash of its unique identifier).
        /// </summary>
        public static uint GetGroupId()
        {
            var deviceId = SystemInfo.deviceUniqueIdentifier ?? string.Empty;
            uint hash = 2166136261;
            foreach (var c in deviceId)
            {
                hash = (hash ^ c) * 16777619;
            }

            return hash % GroupCount;
        }
    }
}
