/*
 * Keeps the player's mailbox on the client in two lists: a summary list of every mail, fetched in
 * one request, and full mails loaded page by page from it. InitMailList resets state, fetches the
 * summaries and loads the first page. Each LoadingNextPageMail then asks for the next ten summary
 * indices and appends the results. After every load or read, the unread and unreceived counts of
 * both lists go out together as a MailStateChange event. Claiming and deleting all mail go
 * straight to the server and leave the local lists unchanged.
 */
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Network;
using Game.Constant;
using Google.Protobuf.Collections;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Mail
{
    /// <summary>
    /// 邮件信息
    /// </summary>
    public class MailModule : ModuleBase
    {
        // 邮件的放的资源类型
        public const int ResourceTypeDiamond = 1; //钻石
        public const int ResourceTypeGold = 2;//金币
        public const int ResourceTypeNoAds = 10; //免广告角色
        public const int ResourceTypeWorker = 11;//召唤工人
        
        /// <summary>
        /// Page size: how many summary indices each LoadingNextPageMail call requests.
        /// </summary>
        private const int ReceiveMailCount = 10;
        /// <summary>
        /// Full mails in load order; grows by one page per successful load and is reset only by
        /// Recycle.
        /// </summary>
        private List<Clientproto.Mail> _mailList = new List<Clientproto.Mail>();
        /// <summary>
        /// Taken from the server response and null until the first successful InitMailList;
        /// RefreshMailState and SetMailIds read it without a null check, so they run only after it
        /// is set.
        /// </summary>
        private RepeatedField<SimpleMail> _simpleMails;
        /// <summary>
        /// Number of pages loaded so far, which SetMailIds uses as the next page to request.
        /// </summary>
        private int _curPageIndex = 0;
        private SceneModule _sceneModule;

        protected override void OnCreate()
        {
            _sceneModule = GetModule<SceneModule>();
            base.OnCreate();
        }

        /// <summary>
        /// Returns to the empty state before a fresh InitMailList; the summary field keeps its old,
        /// now-emptied list until the new response replaces it.
        /// </summary>
        private void Recycle()
        {
            _curPageIndex = 0;
            _mailList.Clear();
            _mailList = new List<Clientproto.Mail>();
            _simpleMails?.Clear();
        }

        public int GetMailCount()
        {
            return _mailList.Count;
        }

        public int GetSimpleMailCount()
        {
            return _simpleMails?.Count ?? 0;
        }

        public Clientproto.Mail GetMail(int index)
        {
            return _mailList[index];
        }

        /// <summary>
        /// Both outputs are 0 for a null or empty list. A later attachment of the same type
        /// replaces an earlier one rather than adding to it, e.g. gold 5 then gold 7 gives gold 7.
        /// </summary>
        public static void GetMailGoldAndDiamond(RepeatedField<MailAttach> mailAttaches, out int gold, out int diamond)
        {
            gold = 0;
            diamond = 0;
            if (mailAttaches == null || mailAttaches.Count == 0)
            {
                return;
            }

            for (var i = 0; i < mailAttaches.Count; i++)
            {
                var item = mailAttaches[i];
                switch (item.Type)
                {
                    case ResourceTypeDiamond:
                        diamond = item.Num;
                        break;
                    case ResourceTypeGold:
                        gold = item.Num;
                        break;
                }
            }
        }

        private void RefreshMailState()
        {
            GetMailListState(out var needReadCount, out var needRecvCount);

            GetSaveMailListState(out var readCount, out var recvCount);
            // Both count pairs and both list sizes go into one context, so listeners can compare
            // the summary totals with the totals of the pages loaded so far.
            var ctx = new MailStateChangeContext(_simpleMails.Count, needReadCount, needRecvCount, _mailList.Count,
                readCount, recvCount);
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.MailStateChange, ctx);
        }

        //云存储的邮件信息数量。
        public void GetSaveMailListState(out int needReadCount, out int needRecvCount)
        {
            needReadCount = 0;
            needRecvCount = 0;
            if (_mailList == null || _mailList.Count == 0)
            {
                return;
            }

            // Counts only the loaded full mails, so until every page is in, these can be lower
            // than the summary counts.
            for (var i = 0; i < _mailList.Count; i++)
            {
                var mail = _mailList[i];
                if (!mail.ReadFlag)
                {
                    needReadCount++;
                }

                if (!mail.RecvFlag)
                {
                    needRecvCount++;
                }
            }
        }

        //邮箱列表的数据信息。
        public void GetMailListState(out int needReadCount, out int needRecvCount)
        {
            needReadCount = 0;
            needRecvCount = 0;
            if (_simpleMails == null || _simpleMails.Count == 0)
            {
                return;
            }

            // Same counting as over the loaded mails, but over every summary, so it also covers
            // mail not yet paged in.
            for (var i = 0; i < _simpleMails.Count; i++)
            {
                var mail = _simpleMails[i];
                if (!mail.ReadFlag)
                {
                    needReadCount++;
                }

                if (!mail.RecvFlag)
                {
                    needRecvCount++;
                }
            }
        }

        public async UniTask<bool> InitMailList()
        {
            // State is cleared before the request, so a failed request leaves the mailbox empty
            // rather than stale.
            Recycle();
            var req = new C2S_GetSimpleMailList();
            var ret = await SendHttpRequest<C2S_GetSimpleMailList, S2C_GetSimpleMailList>(ID.C2SGetSimpleMailList, req);
            if (!ret.Ok)
            {
                return false;
            }

            var data = ret.Data as S2C_GetSimpleMailList;
            _simpleMails = data.SimpleMailList;
            RefreshMailState();
            // False when the request failed, the box has no mail, or the first page failed to
            // load; in the empty case the state event has already been sent.
            return _simpleMails.Count != 0 && (await LoadingNextPageMail()).Ok;
        }

        public async UniTask<Response> LoadingNextPageMail()
        {
            var req = new C2S_GetMailList();
            // Fills the request with the summary indices of page _curPageIndex; e.g. with 23
            // summaries and two pages loaded it asks for indices 20 to 22, and once past the end
            // it sends an empty list.
            SetMailIds(req);
            var resp = await SendHttpRequest<C2S_GetMailList, S2C_GetMailList>(ID.C2SGetMailList, req);
            if (!resp.Ok)
            {
                return resp;
            }

            var data = resp.Data as S2C_GetMailList;
            _mailList.AddRange(data.MailList);
            // The page advances only on success, so a failed call retries the same page next time.
            _curPageIndex += 1;
            RefreshMailState();
            return resp;
        }

        public async UniTask<Response> ReadMail(int index)
        {
            // The same index is used in the loaded list and in the summary list, so it must be
            // valid in both.
            var mail = _mailList[index];
            var req = new C2S_ReadMail
            {
                Index = mail.Index
            };
            var result = await SendHttpRequest<C2S_ReadMail, S2C_ReadMail>(ID.C2SReadMail, req);
            if (result.Ok)
            {
                mail.ReadFlag = true;
                _simpleMails[index].ReadFlag = true;
            }

            // Sent even when the request failed, in which case the counts are unchanged.
            RefreshMailState();
            return result;
        }

        public async UniTask<Drop> ReceiveAllMail()
        {
            // The claim is sent with the current scene id; on failure the result is null, and
            // local read and receive flags are not updated here.
            var req = new C2S_RecvAllMail
            {
                SceneId = _sceneModule.CurrentSceneId
            };

            var resp = await SendHttpRequest<C2S_RecvAllMail, S2C_RecvAllMail>(ID.C2SRecvAllMail, req);
            if (!resp.Ok)
            {
                return null;
            }

            var data = resp.Data as S2C_RecvAllMail;
            return data.Drop;
        }

        public async UniTask<bool> DeletedAllMail()
        {
            var req = new C2S_DelAllMail();
            var resp = await SendHttpRequest<C2S_DelAllMail, S2C_DelAllMail>(ID.C2SDelAllMail, req);
            if (!resp.Ok)
            {
                return false;
            }

            var data = resp.Data as S2C_DelAllMail;
            // True only if the server reports at least one deleted mail index.
            return data.IndexList.Count > 0;
        }

        private void SetMailIds(C2S_GetMailList ctx)
        {
            var indexList = ctx.IndexList;
            var startIndex = _curPageIndex * ReceiveMailCount;
            var endIndex = startIndex + ReceiveMailCount;
            if (endIndex > _simpleMails.Count)
            {
                endIndex = _simpleMails.Count;
            }

            for (int i = startIndex; i < endIndex; i++)
            {
                indexList.Add(_simpleMails[i].Index);
            }
        }
    }
}
