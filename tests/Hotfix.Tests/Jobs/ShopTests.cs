using System;
using System.IO;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Shop;
using Xunit;

namespace Hotfix.Tests.Jobs
{
    [Collection("EngineLoop")]
    public class ShopTests
    {
        [Fact]
        public void Explore()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            session.Run(2f);
            session.Click("MainHomePage(Clone)/PanelBG/PanelRightBottom/ButtonShop");
            session.Run(3f);
            File.WriteAllText("/tmp/shop-screen.txt", session.Screen);
        }
    }
}
