using System.Linq;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.Dialog;
using Xunit;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// The start, the guest login and the home island.
    /// </summary>
    [Collection("EngineLoop")]
    public class StartTests
    {
        [Fact]
        public void GuestLoginReachesTheHomeIslandWithTheBoardFromTheConfigData()
        {
            using var session = new GameSession();
            // The generous bound covers loading up to the login screen.
            session.Until(() => session.Find("LoginLayer(Clone)/SafeArea/PlayBtn"), 30f);

            session.LoginAsGuest();

            var goods = Singleton<Engine.HotfixApp>.Instance().GetModuleManager().GetModule<GoodsModule>().GetAllGoods();
            // The start area's tiles with an initial item in FogConf_Tile.json.
            Assert.Equal(20, goods.Count());
            Assert.True(session.Find("Board/GoodsLayer/Goods(Clone)"));
            Assert.True(session.Find("MainHomePage(Clone)/PanelBG/PanelTop/ResourcesGold"));
            Assert.False(session.Find("LoginLayer(Clone)"));
        }

        [Fact]
        public void AFailedLoginShowsTheDialog()
        {
            // Without a server the login cannot succeed, and the 60 s bound leaves room for it to
            // give up.
            using var session = new GameSession(withServer: false);

            session.Click("SafeArea/PlayBtn");

            session.Until(() => MessageDialogHigh.IsOpen, 60f);
            // The login screen stays, so the player can try again.
            Assert.True(session.Find("LoginLayer(Clone)/SafeArea/PlayBtn"));
        }
    }
}
