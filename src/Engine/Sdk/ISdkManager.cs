/*
 * SDK manager contract: gets a third-party login by CLoginWay and the anti-addiction service, and
 * reads int or string values by module and key name.
 */
using Hotfix.Common.Constant;
using Hotfix.Engine.Base;
using Hotfix.Engine.Manager;

namespace Hotfix.Engine.Sdk
{
    public interface ISdkManager : IClientManager, IBaseObject
    {
        IThirdLogin GetCurrentObj(CLoginWay longinWay);
        
        IAntiAddiction GetAntiAddiction();

        void Update();

        int GetIntValue(string moduleName, string keyName, int defaultValue = 0);

        string GetStringValue(string moduleName, string keyName, string defaultValue = "");
    }
}
