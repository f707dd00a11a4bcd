/*
 * Anti-addiction contract: async startup per user id, remaining seconds, and enter and leave
 * calls.
 */
using Cysharp.Threading.Tasks;

namespace Hotfix.Engine.Sdk
{
    public interface IAntiAddiction
    {
        UniTask<AntiAddictionStartupResult> StartUp(string userId);
        int RemainingTimesInSeconds();
        void EnterGame();
        void LeaveGame();
    }
}
