using System.IO;
using Game.Utils;
using Newtonsoft.Json;

namespace Game
{
    /// <summary>
    /// The game settings of this build, read from StreamingAssets/game_config.json.
    /// </summary>
    public class GameConfig
    {
        public const string FileName = "game_config.json";

        /// <summary>
        /// Base URL of the platform (account) server; the login service posts to platformUrl +
        /// "/account".
        /// </summary>
        public string platformUrl;

        /// <summary>
        /// Distribution channel, e.g. "AppStoreCN", "oppo"; decides the login ways offered.
        /// </summary>
        public string channel;

        /// <summary>
        /// The game's id at the platform, sent with logins and orders.
        /// </summary>
        public string appId;

        /// <summary>
        /// The platform the build is published on, e.g. "mobileqqgame".
        /// </summary>
        public string platformId;

        /// <summary>
        /// Payment platform used when the device's platform names none.
        /// </summary>
        public string payPlatformId;

        /// <summary>
        /// 0 for a development build (test server tools, GM window), greater for a release.
        /// </summary>
        public int release;

        /// <summary>
        /// Reads the settings file from StreamingAssets.
        /// </summary>
        public static GameConfig Load()
        {
            var path = PathUtils.RelativeStreamingAssetsPathToAbsolutePath(FileName);
            return JsonConvert.DeserializeObject<GameConfig>(File.ReadAllText(path));
        }
    }
}
