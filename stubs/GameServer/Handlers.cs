// Game server stand-in (not the real server): the command handlers, one per Clientproto.ID, that
// answer the client's requests from the players kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Clientproto;
using Google.Protobuf;

namespace GameServer
{
    /// <summary>
    /// A failed command: the PackResp.Ret to answer with.
    /// </summary>
    public sealed class CommandError : Exception
    {
        public readonly int Ret;

        public CommandError(int ret, string message) : base(message)
        {
            Ret = ret;
        }
    }

    public sealed class Handlers
    {
        /// <summary>
        /// Return codes; 1–4 have texts in the client's ErrorMsg_Error table.
        /// </summary>
        public const int ServerError = 1;
        public const int BadRequest = 2;
        public const int UnknownCommand = 3;
        public const int SessionError = 23003;

        /// <summary>
        /// Clients reporting an older version than this (environment variable
        /// GAMESERVER_MIN_VERSION, e.g. "2.0.0"; unset: none) are told to update, on login and on
        /// sync.
        /// </summary>
        private static readonly Version MinVersion =
            Version.TryParse(Environment.GetEnvironmentVariable("GAMESERVER_MIN_VERSION"), out var min) ? min : null;

        private sealed class Command
        {
            public bool NeedsSession;
            public Func<Player, ByteString, IMessage> Run;
        }

        private readonly Dictionary<ID, Command> _commands = new Dictionary<ID, Command>();
        private readonly PlayerStore _store;
        private readonly string _address;

        public Handlers(PlayerStore store, string address)
        {
            _store = store;
            _address = address;

            // Hall and login: no session yet.
            On<C2S_GetFrontendAddress>(ID.GetFrontendAddress, false, GetFrontendAddress);
            On<C2S_AccountGuestLogin>(ID.AccountGuestLogin, false, AccountGuestLogin);
            On<C2S_GuestLogin>(ID.GuestLogin, false, GuestLogin);
            On<C2S_Login>(ID.Login, false, Login);

            On<C2S_EnterScene>(ID.EnterSceneReq, true, EnterScene);
            On<C2S_GetSceneInfo>(ID.GetSceneInfoReq, true, GetSceneInfo);
            On<C2S_SetData>(ID.SetDataReq, true, SetData);
            On<C2S_Action>(ID.Action, true, Action);

            On<C2S_GetSimpleMailList>(ID.C2SGetSimpleMailList, true, GetSimpleMailList);
            On<C2S_GetMailList>(ID.C2SGetMailList, true, GetMailList);
            On<C2S_ReadMail>(ID.C2SReadMail, true, ReadMail);
            On<C2S_RecvAllMail>(ID.C2SRecvAllMail, true, RecvAllMail);
            On<C2S_DelAllMail>(ID.C2SDelAllMail, true, DelAllMail);

            On<C2S_SetUserName>(ID.C2SSetDnname, true, SetUserName);
            On<C2S_SetUserHead>(ID.C2SSetUserHead, true, SetUserHead);
            On<C2S_InviteCodeUse>(ID.C2SInviteCodeUse, true, UseInviteCode);
            On<C2S_Delete>(ID.C2SPlayerDel, true, DeletePlayer);
            On<C2S_BindPT>(ID.BindPT, true, BindPlatform);

            On<C2S_PayBuy>(ID.PayBuy, true, PayBuy);
            On<C2S_PayPayed>(ID.PayPayed, true, PayPayed);
        }

        /// <summary>
        /// Answers one PackReq: Cmd echoed, Ret 0 and the serialized S2C_* on success, else an
        /// error code; ServerTime is always the current unix time.
        /// </summary>
        public PackResp Handle(PackReq req)
        {
            var resp = new PackResp { Cmd = req.Cmd, ServerTime = PlayerStore.Now() };
            if (!_commands.TryGetValue((ID)req.Cmd, out var command))
            {
                resp.Ret = UnknownCommand;
                return resp;
            }

            Player player = null;
            if (command.NeedsSession)
            {
                player = _store.FindBySession(req.Uid, req.Session);
                if (player == null)
                {
                    resp.Ret = SessionError;
                    return resp;
                }
            }

            try
            {
                resp.RespData = command.Run(player, req.ReqData).ToByteString();
            }
            catch (CommandError e)
            {
                Console.WriteLine("  {0}: {1}", (ID)req.Cmd, e.Message);
                resp.Ret = e.Ret;
            }
            catch (InvalidProtocolBufferException e)
            {
                Console.WriteLine("  {0}: bad request body: {1}", (ID)req.Cmd, e.Message);
                resp.Ret = BadRequest;
            }

            return resp;
        }

        private void On<TReq>(ID id, bool needsSession, Func<Player, TReq, IMessage> handler)
            where TReq : IMessage<TReq>, new()
        {
            var parser = new MessageParser<TReq>(() => new TReq());
            _commands[id] = new Command
            {
                NeedsSession = needsSession,
                Run = (player, data) => handler(player, parser.ParseFrom(data))
            };
        }

        private static void Require(bool condition, string message)
        {
            if (!condition)
            {
                throw new CommandError(BadRequest, message);
            }
        }

        #region hall and login

        private IMessage GetFrontendAddress(Player noSession, C2S_GetFrontendAddress req)
        {
            return new S2C_GetFrontendAddress { Address = _address };
        }

        /// <summary>
        /// A hall account for a machine id; its id is the uid of that machine's guest player.
        /// </summary>
        private IMessage AccountGuestLogin(Player noSession, C2S_AccountGuestLogin req)
        {
            Require(!string.IsNullOrEmpty(req.MachineId), "no machine id");
            var player = _store.GetGuest(req.MachineId, out _);
            _store.NewSession(player);
            return new S2C_AccountGuestLogin
            {
                AccountId = player.Uid,
                AccountSession = player.Session,
                AccountGameSession = player.Session
            };
        }

        private IMessage GuestLogin(Player noSession, C2S_GuestLogin req)
        {
            Require(!string.IsNullOrEmpty(req.MachineId), "no machine id");
            var player = _store.GetGuest(req.MachineId, out var isNew);
            return LoginReply(player, isNew, req.Version);
        }

        private IMessage Login(Player noSession, C2S_Login req)
        {
            Require(!string.IsNullOrEmpty(req.PtUid), "no platform user id");
            var player = _store.GetPlatform(req.Pt, req.PtUid, out var isNew);
            return LoginReply(player, isNew, req.Version);
        }

        /// <summary>
        /// A new session and what the client needs to go on: whether it must update first, ad
        /// keys, the random seed, the profile, and the saved gifts, pay records and bubbles.
        /// </summary>
        private IMessage LoginReply(Player player, bool isNew, string clientVersion)
        {
            _store.NewSession(player);
            var reply = new S2C_Login
            {
                Uid = player.Uid,
                Session = player.Session,
                ZoneInfo = 0,
                ForceUpdate = MustUpdate(clientVersion),
                HasReg = !isNew,
                Name = player.Name,
                Head = player.Head,
                RegTime = player.RegTime,
                RandomSeed = player.RandomSeed,
                AdInfo = new AdInfo { Key = "stand-in", UnitA = "stand-in-a", UnitB = "stand-in-b" },
                ActionIndex = player.ActionIndex,
                PayedGifts = { player.Saved.PayedGifts.Select(g => g.Clone()) },
                Records = { player.Saved.Records.ToDictionary(r => r.Key, r => r.Value.Clone()) },
                SceneBubbles = { player.Saved.SceneBubbles.ToDictionary(b => b.Key, b => b.Value.Clone()) }
            };
            return reply;
        }

        #endregion

        #region scene and sync

        /// <summary>
        /// The player's state on entering: the scene (saved or new) and the rest of the last
        /// snapshot.
        /// </summary>
        private IMessage EnterScene(Player player, C2S_EnterScene req)
        {
            Require(req.SceneId > 0, "no scene id");
            var scene = _store.GetScene(player, req.SceneId);
            _store.PrepareIslands(player);
            var saved = player.Saved;
            var reply = new S2C_EnterScene
            {
                Scene = scene.Clone(),
                ItemIndex = saved.ItemIndex,
                Gold = saved.Gold,
                Diamond = saved.Diamond,
                AdWatchTimes = saved.AdWatchTimes,
                NoAdsExpireTime = saved.NoAdsExpireTime,
                AdData = saved.AdData?.Clone(),
                AccUseDiamond = saved.AccUseDiamond,
                UnlockFuncs = { saved.UnlockFuncs },
                TimeGifts = { saved.TimeGifts },
                GuideIds = { saved.GuideIds },
                CurGuideId = saved.CurGuideId,
                CurGuideIds = { saved.CurGuideIds },
                ArrowIds = { saved.ArrowIds },
                ActDataList = { saved.ActDataList.Select(a => a.Clone()) },
                Praise = saved.Praise?.Clone()
            };
            if (player.Mails.Any(m => !m.ReadFlag || (!m.RecvFlag && m.AttachList.Count > 0)))
            {
                reply.RedPointMap[(int)RedPointType.Mail] = new RedPointInfo { HasRedPoint = true };
            }

            return reply;
        }

        private IMessage GetSceneInfo(Player player, C2S_GetSceneInfo req)
        {
            Require(req.SceneId > 0, "no scene id");
            return new S2C_GetSceneInfo { Scene = _store.GetScene(player, req.SceneId).Clone() };
        }

        private IMessage SetData(Player player, C2S_SetData req)
        {
            Require(req.SetData != null, "no snapshot");
            Store(player, req.SetData);
            return new S2C_SetData { SetData = new SetData { ForceUpdate = MustUpdate(req.SetData.Version) } };
        }

        private static bool MustUpdate(string clientVersion)
        {
            return MinVersion != null && (!Version.TryParse(clientVersion, out var version) || version < MinVersion);
        }

        /// <summary>
        /// Player action records: only their index is kept; the snapshot sent with them is stored.
        /// </summary>
        private IMessage Action(Player player, C2S_Action req)
        {
            if (req.SetData != null)
            {
                Store(player, req.SetData);
            }

            var actions = req.ActionInfo?.ActionList;
            if (actions != null && actions.Count > 0)
            {
                player.ActionIndex = Math.Max(player.ActionIndex, actions.Max(a => a.ActionIndex));
            }

            return new S2C_Action { ActionIndex = player.ActionIndex };
        }

        /// <summary>
        /// The snapshot's scene replaces the stored scene of its id; the rest of the snapshot
        /// replaces the saved player data.
        /// </summary>
        private static void Store(Player player, SetData snapshot)
        {
            var saved = snapshot.Clone();
            if (saved.Scene != null && saved.Scene.SceneId > 0)
            {
                // The event an island belongs to is the server's: the snapshot leaves it out.
                if (player.Scenes.TryGetValue(saved.Scene.SceneId, out var stored))
                {
                    saved.Scene.ActId = stored.ActId;
                }

                player.Scenes[saved.Scene.SceneId] = saved.Scene;
            }

            saved.Scene = null;
            saved.ItemIndex = Math.Max(saved.ItemIndex, player.Saved.ItemIndex);
            player.Saved = saved;
        }

        #endregion

        #region mail

        private IMessage GetSimpleMailList(Player player, C2S_GetSimpleMailList req)
        {
            var reply = new S2C_GetSimpleMailList();
            reply.SimpleMailList.AddRange(player.Mails.Select(m =>
                new SimpleMail { Index = m.Index, ReadFlag = m.ReadFlag, RecvFlag = m.RecvFlag }));
            return reply;
        }

        private IMessage GetMailList(Player player, C2S_GetMailList req)
        {
            var reply = new S2C_GetMailList();
            foreach (var index in req.IndexList)
            {
                var mail = player.Mails.FirstOrDefault(m => m.Index == index);
                if (mail != null)
                {
                    reply.MailList.Add(mail.Clone());
                }
            }

            return reply;
        }

        private IMessage ReadMail(Player player, C2S_ReadMail req)
        {
            var mail = player.Mails.FirstOrDefault(m => m.Index == req.Index);
            Require(mail != null, "no mail " + req.Index);
            mail.ReadFlag = true;
            return new S2C_ReadMail();
        }

        /// <summary>
        /// Every attachment not yet received: resources by type into Resources, goods (by id)
        /// into one bubble. The mails are then read and received.
        /// </summary>
        private IMessage RecvAllMail(Player player, C2S_RecvAllMail req)
        {
            var drop = new Drop();
            var bubble = new Bubble();
            foreach (var mail in player.Mails.Where(m => !m.RecvFlag))
            {
                foreach (var attach in mail.AttachList)
                {
                    if (attach.Id > 0)
                    {
                        bubble.Ids.Add(attach.Id);
                        bubble.Nums.Add(attach.Num);
                    }
                    else
                    {
                        drop.Resources.TryGetValue(attach.Type, out var count);
                        drop.Resources[attach.Type] = count + attach.Num;
                    }
                }

                mail.RecvFlag = true;
                mail.ReadFlag = true;
            }

            if (bubble.Ids.Count > 0)
            {
                drop.Bubble = bubble;
            }

            return new S2C_RecvAllMail { Drop = drop };
        }

        /// <summary>
        /// Deletes the mails with nothing left to receive.
        /// </summary>
        private IMessage DelAllMail(Player player, C2S_DelAllMail req)
        {
            var reply = new S2C_DelAllMail();
            var done = player.Mails.Where(m => m.RecvFlag || m.AttachList.Count == 0).ToList();
            foreach (var mail in done)
            {
                player.Mails.Remove(mail);
                reply.IndexList.Add(mail.Index);
            }

            return reply;
        }

        #endregion

        #region profile and account

        private IMessage SetUserName(Player player, C2S_SetUserName req)
        {
            Require(!string.IsNullOrWhiteSpace(req.Name), "empty name");
            player.Name = req.Name;
            return new S2C_SetUserName();
        }

        private IMessage SetUserHead(Player player, C2S_SetUserHead req)
        {
            player.Head = req.Id;
            return new S2C_SetUserHead();
        }

        /// <summary>
        /// A player's invite code is its uid. Each player may redeem one code of another known
        /// player, for a little gold and diamonds.
        /// </summary>
        private IMessage UseInviteCode(Player player, C2S_InviteCodeUse req)
        {
            var code = req.InviteCode?.Trim();
            var inviter = _store.FindByUid(code);
            Require(inviter != null, "unknown invite code " + code);
            Require(inviter != player, "own invite code");
            Require(!player.InviteCodeUsed, "an invite code was already used");
            player.InviteCodeUsed = true;
            return new S2C_InviteCodeUse
            {
                Drop = new Drop
                {
                    Resources =
                    {
                        { PlayerStore.MailGold, PlayerStore.WelcomeGold },
                        { PlayerStore.MailDiamond, PlayerStore.WelcomeDiamond }
                    }
                }
            };
        }

        private IMessage DeletePlayer(Player player, C2S_Delete req)
        {
            _store.Delete(player);
            return new S2C_Delete();
        }

        private IMessage BindPlatform(Player player, C2S_BindPT req)
        {
            Require(!string.IsNullOrEmpty(req.PtUid), "no platform user id");
            _store.Bind(player, req.Pt, req.PtUid);
            return new S2C_BindPT();
        }

        #endregion

        #region payment

        /// <summary>
        /// An unpaid order "uid_n" for the shop item.
        /// </summary>
        private IMessage PayBuy(Player player, C2S_PayBuy req)
        {
            var orderId = player.Uid + "_" + ++player.LastOrder;
            player.Orders[orderId] = req.Clone();
            return new S2C_PayBuy { OrderId = orderId };
        }

        /// <summary>
        /// A paid order: the order id is found as a whole word in the proof of payment
        /// ("order|transaction|product", or a receipt holding it). The order becomes a paid, not
        /// yet shipped gift and is counted in the pay records. The stand-in checks no store, so
        /// every purchase is a test one.
        /// </summary>
        private IMessage PayPayed(Player player, C2S_PayPayed req)
        {
            var data = GooglePlayAccountId(req.OrderData) ?? req.OrderData ?? string.Empty;
            var orderId = player.Orders.Keys.FirstOrDefault(id =>
                Regex.IsMatch(data, "(?<![0-9A-Za-z_])" + Regex.Escape(id) + "(?![0-9A-Za-z_])"));
            Require(orderId != null, "no order in the proof of payment");
            var order = player.Orders[orderId];
            if (player.PaidOrders.Add(orderId))
            {
                player.Saved.PayedGifts.Add(new PayedGift { OrderId = orderId, ShopType = order.ShopType, GiftId = order.GoodsId });
                if (!player.Saved.Records.TryGetValue(order.ShopType, out var record))
                {
                    record = new PayRecord();
                    player.Saved.Records[order.ShopType] = record;
                }

                record.Buys.TryGetValue(order.GoodsId, out var count);
                record.Buys[order.GoodsId] = count + 1;
            }

            return new S2C_PayPayed { ShopType = order.ShopType, GoodsId = order.GoodsId, IsTest = true };
        }

        /// <summary>
        /// A Google Play receipt ({"Payload": "{\"json\": \"{...}\"}"}) carries the game's order
        /// in the purchase's obfuscatedAccountId; null for any other proof.
        /// </summary>
        private static string GooglePlayAccountId(string receipt)
        {
            try
            {
                using var outer = JsonDocument.Parse(receipt ?? string.Empty);
                using var payload = JsonDocument.Parse(outer.RootElement.GetProperty("Payload").GetString() ?? string.Empty);
                using var purchase = JsonDocument.Parse(payload.RootElement.GetProperty("json").GetString() ?? string.Empty);
                return purchase.RootElement.GetProperty("obfuscatedAccountId").GetString();
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
            {
                return null;
            }
        }

        #endregion
    }
}
