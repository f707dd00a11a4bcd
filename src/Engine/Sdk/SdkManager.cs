/*
 * Owns the third-party login providers and the SDK configuration read from sdk_config.json in
 * streaming assets. The constructor builds the login map: Facebook always, plus a USDK login when
 * the channel is a USDK channel that maps to a defined login way. Config lookups return real
 * values only after Activate, which loads the JSON first and then awaits each provider's Init one
 * after another. Update and Deactivate forward to every provider. GetIntValue and GetStringValue
 * read a two-level module/key lookup from the loaded JSON.
 */
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Manager;
using LitJson;
using UnityEngine;
using vFrame.Core.FileReaders;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.Sdk
{
    public class SdkManager : ClientManager, ISdkManager
    {
        /// <summary>
        /// Keyed by login way. A channel whose login way is FACEBOOK would replace the Facebook
        /// entry with a UsdkLogin.
        /// </summary>
        public Dictionary<CLoginWay, IThirdLogin> _loginMap;
        public CLoginWay _currentLoginWay;
        private JsonData _sdkConfigData;
        private readonly AntiAddiction _antiAddiction;

        private static string SdkConfigPath => PathUtils.RelativeStreamingAssetsPathToAbsolutePath("sdk_config.json");

        public SdkManager()
        {
            var channel = Singleton<GameApp>.Instance().GetGameConfig().channel;

            _loginMap = new Dictionary<CLoginWay, IThirdLogin>();
            _loginMap[CLoginWay.FACEBOOK] = new FaceBookLogin();

            if (ChannelDef.IsUSDKLogin(channel))
            {
                var loginWay = ChannelDef.ChannelNameToLoginWay(channel);
                if (loginWay != CLoginWay.UNDEFINED)
                {
                    _loginMap[loginWay] = new UsdkLogin();
                }
            }

            _antiAddiction = new AntiAddiction(this);
        }

        private async UniTask LoadSDKConfig()
        {
            var path = SdkConfigPath;
            // On iPhone the file is read directly with FileReader. Other platforms fetch it
            // through UnityWebRequest, which can also read streaming assets that are not plain
            // files, such as those packed inside an Android APK.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                var reader = new FileReader();
                if (!reader.FileExist(path))
                {
                    // 拆列表的时候可能会有问题，现在这段代码是专门为了处理这个问题的
                    var split_base_path = path.Replace("base.apk", "split_base_assets.apk");
                    // For example, a path under base.apk is retried under split_base_assets.apk.
                    // FileNotFoundException is thrown only when neither file exists.
                    if (!reader.FileExist(split_base_path))
                    {
                        throw new FileNotFoundException("sdk_config.json not found.");
                    }
                    else
                    {
                        path = split_base_path;
                    }
                }

                Logger.Info(LogTagDef.SDK, "sdk_config found at path: {0}", path);
                var dataJson = reader.ReadAllText(path);
                // Missing or empty text is treated as an error, not as an empty config.
                if (string.IsNullOrEmpty(dataJson))
                {
                    throw new System.Exception("sdk_config data cannot be empty.");
                }

                _sdkConfigData = JsonMapper.ToObject(dataJson);
            }
            else
            {
                UnityEngine.Networking.UnityWebRequest webRequest = UnityEngine.Networking.UnityWebRequest.Get(path);
                await webRequest.SendWebRequest();
                // Any request failure throws with the path, both error texts and the result, and
                // this stops Activate before any provider is initialized.
                if (webRequest.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    throw new System.Exception(string.Format("sdk_config request data failed,path:{0}, webRequest.error:{1}, dowloadHandler.error{2}, result: {3}", path,
                        webRequest.error, webRequest.downloadHandler.error, webRequest.result));
                }

                if (string.IsNullOrEmpty(webRequest.downloadHandler.text))
                {
                    throw new System.Exception("sdk_config data cannot be empty.");
                }

                _sdkConfigData = JsonMapper.ToObject(webRequest.downloadHandler.text);
            }
        }

        public void Update()
        {
            foreach (var item in _loginMap)
            {
                item.Value.Update();
            }
        }

        public override async UniTask Activate()
        {
            // Providers are initialized only after the config loads. An exception from
            // LoadSDKConfig propagates and skips every Init.
            await LoadSDKConfig();

            foreach (var item in _loginMap)
            {
                // Inits run in sequence, so a provider whose Init never completes blocks the ones
                // after it.
                await item.Value.Init();
            }
        }

        public override UniTask Deactivate()
        {
            foreach (var item in _loginMap)
            {
                item.Value.Deactivate();
            }

            return UniTask.CompletedTask;
        }

        public IAntiAddiction GetAntiAddiction()
        {
            return _antiAddiction;
        }

        public IThirdLogin GetCurrentObj(CLoginWay longinWay)
        {
            // Returns null for a login way that has no provider in the map.
            if (!_loginMap.TryGetValue(longinWay, out var item))
            {
                return null;
            }

            return _loginMap[longinWay];
        }

        public int GetIntValue(string moduleName, string keyName, int defaultValue = 0)
        {
            // Defaults apply before the config loads and for an unknown module or key.
            var jsonData = GetSDKConfigJsonData(moduleName, keyName);
            if (jsonData == null)
            {
                return defaultValue;
            }

            return (int) jsonData;
        }

        public string GetStringValue(string moduleName, string keyName, string defaultValue = "")
        {
            var jsonData = GetSDKConfigJsonData(moduleName, keyName);
            if (jsonData == null)
            {
                return defaultValue;
            }

            return (string) jsonData;
        }

        private JsonData GetSDKConfigJsonData(string moduleName, string keyName)
        {
            // Returns null before the config is loaded, for a missing module or for a missing key.
            // Callers map null to their default.
            if (_sdkConfigData == null)
            {
                return null;
            }

            if (!_sdkConfigData.Keys.Contains(moduleName))
            {
                return null;
            }

            var moduleData = _sdkConfigData[moduleName];
            if (!moduleData.Keys.Contains(keyName))
            {
                return null;
            }

            return moduleData[keyName];
        }
    }
}
