using Game;
using Game.Common;
using Game.Constant;
using UnityEngine;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The app side's settings and texts, read from the files in StreamingAssets.
    /// </summary>
    [Collection("EngineLoop")]
    public class GameAppTests
    {
        [Fact]
        public void GameSettingsComeFromTheStreamingAssetsFile()
        {
            var config = GameConfig.Load();

            // These are the values in the settings file in StreamingAssets, so changing that file
            // means changing these expectations.
            Assert.Equal("http://127.0.0.1:18080", config.platformUrl);
            Assert.Equal("guest", config.channel);
            Assert.Equal("googleplay", config.payPlatformId);
            Assert.Equal(0, config.release);
            // GameApp hands out the same config object on every call, and its values match what
            // Load reads.
            Assert.Same(GameApp.Instance().GetGameConfig(), GameApp.Instance().GetGameConfig());
            Assert.Equal(config.platformUrl, GameApp.Instance().GetGameConfig().platformUrl);
        }

        [Fact]
        public void TextsComeFromTheLanguageTableAndAMissingIdIsReported()
        {
            EngineLoop.Init();
            var dispatcher = new vFrame.Core.Events.EventDispatcher();
            string missing = null;
            // The listener records the id reported as missing, so a found text can be told from a
            // fallback.
            dispatcher.AddEventListener(e => missing = (string)e.GetContext(), (int)SysEventIdDef.LanguageStringMiss);
            var localization = new Localization(dispatcher, LanguageType.English);

            Assert.Equal("Confirm", localization.GetText("ID_BUTTON_CONFIRM"));
            Assert.Equal("Plank", localization.GetText("Plank"));
            Assert.Null(missing);
            // A missing id comes back as the text itself and is reported through the
            // LanguageStringMiss event.
            Assert.Equal("ID_NO_SUCH_TEXT", localization.GetText("ID_NO_SUCH_TEXT"));
            Assert.Equal("ID_NO_SUCH_TEXT", missing);
        }

        [Fact]
        public void ServiceKeysOfOneServerAreOne()
        {
            // Enum members with one value print one name, so these kinds share one service key,
            // while Platform and Normal stay apart.
            Assert.Equal(ServerType.Platform.ToString(), ServerType.WEBHALL.ToString());
            Assert.Equal(ServerType.Normal.ToString(), ServerType.GAME.ToString());
            Assert.Equal(ServerType.Normal.ToString(), ServerType.Auth.ToString());
            Assert.Equal(ServiceType.Http.ToString(), ServiceType.GAME.ToString());
            Assert.NotEqual(ServerType.Platform.ToString(), ServerType.Normal.ToString());
        }
    }
}
