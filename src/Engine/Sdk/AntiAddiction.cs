/*
 * Answers anti-addiction queries with fixed values and calls no SDK. Start-up always completes at
 * once with code 500, the remaining time is unlimited, and entering or leaving the game is only
 * logged.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using vFrame.Core.Loggers;

namespace Hotfix.Engine.Sdk
{
    public class AntiAddiction : IAntiAddiction
    {
        public AntiAddiction(SdkManager sdkManager)
        {
        }

        public UniTask<AntiAddictionStartupResult> StartUp(string userId)
        {
            Logger.Info(LogTagDef.SDK, "AntiAddiction::StartUp");
            return UniTask.FromResult(new AntiAddictionStartupResult
            {
                code = 500,
            });
        }

        public int RemainingTimesInSeconds()
        {
            Logger.Info(LogTagDef.SDK, "AntiAddiction::RemainingTimesInSeconds");
            // int.MaxValue makes any remaining-time check by a caller see no limit.
            return int.MaxValue;
        }

        public void EnterGame()
        {
            Logger.Info(LogTagDef.SDK, "AntiAddiction::EnterGame");
        }

        public void LeaveGame()
        {
            Logger.Info(LogTagDef.SDK, "AntiAddiction::LeaveGame");
        }
    }

    public class AntiAddictionStartupResult
    {
        public int code;
    }
}
