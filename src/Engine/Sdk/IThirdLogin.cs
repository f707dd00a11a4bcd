/*
 * Third-party login contract: async Init and cancellable Login, then uid and session getters,
 * logout and an Update call.
 */
using Cysharp.Threading.Tasks;

namespace Hotfix.Engine.Sdk
{
    public interface IThirdLogin
    {
        UniTask<bool> Init();
        void Deactivate();
        bool CheckLogin();
        UniTask<ThirdLoginReturn> Login(System.Threading.CancellationToken cancellationToken);

        string GetUid();
        string GetSession();

        void LoginOut();

        void Update();
    }
}
