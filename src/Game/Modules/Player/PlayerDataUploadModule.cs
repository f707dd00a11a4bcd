/*
 * Uploads the full client snapshot to the server over HTTP and applies what comes back. The
 * response updates red points, may raise a forced-update dialog that quits the app, and feeds
 * activity results back to the activity module. On failure it logs the compressed payload; in
 * non-release builds it writes each successful upload to a local log file.
 */
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Module;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Badge;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Dialog;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Player
{
    public class PlayerDataUploadModule : PlayerDataModuleBase
    {
        private BadgeModule _badgeModule;
        private ActivityModule _actModule;

        protected override void OnActivate()
        {
            // The base runs first because it caches the modules that CollectClientFullData needs.
            base.OnActivate();

            _badgeModule = GetModule<BadgeModule>();
            _actModule = GetModule<ActivityModule>();

            InitLogFile("client_data");
        }

        public async UniTask<bool> UploadClientData()
        {
            // Requires a current scene; see IsReadyToUpload.
            var ctx = new C2S_SetData { SetData = CollectClientFullData() };
            var response = await SendHttpRequest<C2S_SetData, S2C_SetData>(MsgDef.MsgID.SetDataReq, ctx, NetworkOptions);
            if (!response.NetworkOk)
            {
                // The payload is compressed so that it fits on one log line.
                Logger.Warning(LogTagDef.PlayerSync, "Player data upload failed, network error: {0}", CompressString(ctx.ToString()));
                return false;
            }

            if (!response.Ok)
            {
                // A FunctionClosure code returns false without logging an error.
                if (response.RespRet != ErrorCode.FunctionClosure)
                    Logger.Error(LogTagDef.PlayerSync, "Player data upload failed, uid: {0}, error code: {1}, data: {2}", GetUID(), response.RespRet, CompressString(ctx.ToString()));
                return false;
            }

            var ret = response.Data as S2C_SetData;
            if (ret == null) return false;

            if (ret.RedPointMap.Count > 0)
                _badgeModule.LoadRedPoint(ret.RedPointMap);

            if (ret.SetData != null)
            {
                var data = ret.SetData;

                // The dialog is awaited only until it is shown, not until it is clicked.
                if (data.ForceUpdate)
                {
                    await ForceUpdate();
                }

                //处理小游戏结果
                _actModule.LoadServeActivityInfo(data.ActDataList);
            }

            // Only when the release value is 0 or less.
            if (Singleton<GameApp>.Instance().GetGameConfig().release <= 0)
            {
                var logText = JsonUtils.PrettyPrint(ctx);
                LogToFileAction?.Invoke("Full Data uploaded: " + logText);
            }

            return true;
        }
        
        private async UniTask ForceUpdate()
        {
            var title = LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS");
            var text = LocalizationUtils.GetLocalizedText("ID_FORCE_UPDATE");
            var context = new DialogContext(title, text, "ID_BUTTON_CANCLE","ID_BUTTON_CONFIRM" );
           
            var dialog = await View.CreateTopView<MessageDialog>(GetDestroyToken(), context);
            // Clicking quits the application.
            dialog.SetClickListener(() =>
            {
                global::Game.Common.ApplicationUtils.Quit();
                return true;
            });
        }
    }
}
