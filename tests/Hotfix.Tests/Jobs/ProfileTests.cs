using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Mail;
using Hotfix.Game.Modules.Player;
using Xunit;

namespace Hotfix.Tests.Jobs
{
    /// <summary>
    /// Jobs 2 and 37–46: social login, mail, the review prompt, the profile, the settings, binding a
    /// social account, invite codes and deleting the account.
    /// </summary>
    [Collection("EngineLoop")]
    public class ProfileTests
    {
        private const string Hud = "MainHomePage(Clone)/PanelBG/PanelTop/ButtonContent/";
        private const string Mail = "MailPanel(Clone)/SafeArea/PanelMail/";

        private static T Module<T>() where T : ModuleBase
        {
            return Singleton<Engine.HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }

        [Fact]
        public void TheWelcomeMailIsReadAndItsGiftReceived()
        {
            using var session = new GameSession();
            session.LoginAsGuest();
            var player = Module<PlayerModule>();
            var gold = player.Gold;
            var diamond = player.Diamond;

            session.Click(Hud + "ButtonMail");
            session.Click(Mail + "MailList/ScrollMail/Viewport/Content/Item_0/Normal");
            session.Until(() => Module<MailModule>().GetMail(0).ReadFlag, 10f);
            session.Click(Mail + "MailList/ButtonReceive");

            session.Until(() => player.Gold == gold + 100, 10f);
            Assert.Equal(diamond + 10, player.Diamond);
        }
    }
}
