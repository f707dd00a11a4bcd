/*
 * The login step of the state machine. It gives base-class preloading a PreloadAssetsCalculator
 * held for this state's lifetime, and its Enter runs the base entry before switching the UI to the
 * login layer. It keeps no scene view or preloader, so leaving this state uses only the base
 * behavior.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.GameState;
using Hotfix.Engine.Resource;
using Hotfix.Game.Resource.Calculators;
using Hotfix.Game.UI.Login;

namespace Hotfix.Game.GameStates
{
    public class LoginState : GameStateBase
    {
        private readonly PreloadAssetsCalculator _calculator = new PreloadAssetsCalculator();

        public LoginState(SimpleStateMachine fsm) : base(fsm)
        {
        }

        public override GameStateName GetName()
        {
            return GameStateName.LoginState;
        }


        protected override IPreloadAssetCalculator GetPreloadAssetCalculator()
        {
            return _calculator;
        }

        public override async UniTask Enter(object context)
        {
            await base.Enter(context);
            await Singleton<HotfixApp>.Instance().GetUIManager().ChangeLayer<LoginLayer>();
        }
    }
}
