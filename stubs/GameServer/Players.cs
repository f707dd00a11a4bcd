// Game server stand-in (not the real server): the players it keeps in memory, and the starting
// scene of a new player, built from the config tables that the client ships.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Clientproto;

namespace GameServer
{
    /// <summary>
    /// One player: profile, session, saved scenes, the rest of the client's last snapshot, mails
    /// and payment orders.
    /// </summary>
    public sealed class Player
    {
        public string Uid;
        public string Session;
        public string Name;
        public int Head;
        public long RegTime;
        public ulong RandomSeed;
        public string MachineId;
        public readonly List<string> PlatformKeys = new List<string>();

        /// <summary>
        /// The client's last snapshot without its scene: goods index, gold, diamonds, guides,
        /// unlocked functions, gifts, pay records and so on.
        /// </summary>
        public SetData Saved = new SetData();
        public readonly Dictionary<int, Scene> Scenes = new Dictionary<int, Scene>();
        public ulong ActionIndex;

        public readonly List<Mail> Mails = new List<Mail>();
        public int LastMailIndex;
        public bool InviteCodeUsed;

        public readonly Dictionary<string, C2S_PayBuy> Orders = new Dictionary<string, C2S_PayBuy>();
        public readonly HashSet<string> PaidOrders = new HashSet<string>();
        public int LastOrder;
    }

    /// <summary>
    /// Players by uid, by guest machine id and by bound platform account.
    /// </summary>
    public sealed class PlayerStore
    {
        /// <summary>
        /// Resource types of mail attachments and drops, as the client's MailModule reads them.
        /// </summary>
        public const int MailDiamond = 1;
        public const int MailGold = 2;

        public const int StartGold = 200;
        public const int StartDiamond = 50;
        public const int WelcomeGold = 100;
        public const int WelcomeDiamond = 10;

        private readonly Dictionary<string, Player> _byUid = new Dictionary<string, Player>();
        private readonly Dictionary<string, Player> _byMachine = new Dictionary<string, Player>();
        private readonly Dictionary<string, Player> _byPlatform = new Dictionary<string, Player>();
        private readonly StartingData _start;
        private int _lastUid = 100000;

        public PlayerStore(StartingData start)
        {
            _start = start;
        }

        public Player FindByUid(string uid)
        {
            return uid != null && _byUid.TryGetValue(uid, out var player) ? player : null;
        }

        /// <summary>
        /// The player whose current session this is, or null.
        /// </summary>
        public Player FindBySession(string uid, string session)
        {
            var player = FindByUid(uid);
            return player != null && !string.IsNullOrEmpty(session) && player.Session == session ? player : null;
        }

        /// <summary>
        /// The guest player of a machine id; isNew tells whether it was made now.
        /// </summary>
        public Player GetGuest(string machineId, out bool isNew)
        {
            isNew = !_byMachine.TryGetValue(machineId, out var player);
            if (isNew)
            {
                player = Create();
                player.MachineId = machineId;
                _byMachine[machineId] = player;
            }

            return player;
        }

        /// <summary>
        /// The player of a platform account: one bound to it, else the player whose uid the
        /// account id is (a hall guest account), else a new player bound to it.
        /// </summary>
        public Player GetPlatform(string pt, string ptUid, out bool isNew)
        {
            isNew = false;
            var key = pt + "/" + ptUid;
            if (_byPlatform.TryGetValue(key, out var player))
            {
                return player;
            }

            player = FindByUid(ptUid);
            if (player == null)
            {
                player = Create();
                isNew = true;
            }

            Bind(player, pt, ptUid);
            return player;
        }

        public void Bind(Player player, string pt, string ptUid)
        {
            var key = pt + "/" + ptUid;
            if (_byPlatform.TryGetValue(key, out var old))
            {
                old.PlatformKeys.Remove(key);
            }

            _byPlatform[key] = player;
            player.PlatformKeys.Add(key);
        }

        public void Delete(Player player)
        {
            _byUid.Remove(player.Uid);
            if (player.MachineId != null)
            {
                _byMachine.Remove(player.MachineId);
            }

            foreach (var key in player.PlatformKeys)
            {
                _byPlatform.Remove(key);
            }

            player.Session = null;
        }

        public void NewSession(Player player)
        {
            player.Session = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        /// <summary>
        /// The player's saved scene, or a new one at level 1 with the starting board.
        /// </summary>
        public Scene GetScene(Player player, int sceneId)
        {
            if (!player.Scenes.TryGetValue(sceneId, out var scene))
            {
                var itemIndex = player.Saved.ItemIndex;
                scene = _start.NewScene(sceneId, ref itemIndex, Now());
                player.Saved.ItemIndex = itemIndex;
                player.Scenes[sceneId] = scene;
            }

            return scene;
        }

        /// <summary>
        /// The islands the client fetches later with GetSceneInfoReq get their starting boards now,
        /// so that the item index the entered scene's reply carries is past their goods: the client
        /// numbers new goods from that index only.
        /// </summary>
        public void PrepareIslands(Player player)
        {
            foreach (var sceneId in _start.IslandSceneIds)
            {
                GetScene(player, sceneId);
            }
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private Player Create()
        {
            var now = Now();
            var player = new Player
            {
                Uid = (++_lastUid).ToString(),
                RegTime = now,
                Head = _start.DefaultHead,
                RandomSeed = (ulong)Random.Shared.NextInt64(1, long.MaxValue),
                Saved = new SetData { Gold = StartGold, Diamond = StartDiamond }
            };
            player.Name = "Guest" + player.Uid;
            player.Mails.Add(new Mail
            {
                Index = ++player.LastMailIndex,
                Title = "Welcome!",
                Content = "Welcome to the island. Here is a small gift to start with.",
                Sender = "Island Team",
                SendTime = now,
                ExpireTime = now + 30 * 24 * 3600,
                AttachList =
                {
                    new MailAttach { Type = MailGold, Num = WelcomeGold },
                    new MailAttach { Type = MailDiamond, Num = WelcomeDiamond }
                }
            });
            _byUid[player.Uid] = player;
            return player;
        }
    }

    /// <summary>
    /// What a new scene starts with, read from the client's config tables (one JSON array of
    /// records per table): FogConf_Fog (areas), FogConf_Tile (cells and their initial goods),
    /// SceneConf_Scene (starting workers), LevelConf_Level (stamina cap of level 1),
    /// ActivityConf_Activity (the event of an event island) and NpcConf_Npc (the default head).
    /// </summary>
    public sealed class StartingData
    {
        private const int DefaultWorkers = 2;
        private const int DefaultStamina = 100;
        private const int ActivitySceneType = 3;

        private readonly List<JsonElement> _areas;
        private readonly List<JsonElement> _tiles;
        private readonly List<JsonElement> _scenes;
        private readonly List<JsonElement> _levels;
        private readonly List<JsonElement> _goods;
        private readonly List<JsonElement> _activities;
        public readonly int DefaultHead;

        public StartingData(string configDir)
        {
            _areas = ReadTable(configDir, "FogConf_Fog");
            _tiles = ReadTable(configDir, "FogConf_Tile");
            _scenes = ReadTable(configDir, "SceneConf_Scene");
            _levels = ReadTable(configDir, "LevelConf_Level");
            _goods = ReadTable(configDir, "GoodsConf_Goods");
            _activities = ReadTable(configDir, "ActivityConf_Activity");
            DefaultHead = ReadTable(configDir, "NpcConf_Npc").Select(r => Int(r, "NpcId")).FirstOrDefault();
        }

        /// <summary>
        /// SceneConf_Scene's scenes.
        /// </summary>
        public IEnumerable<int> IslandSceneIds => _scenes.Select(r => Int(r, "Scene"));

        public int AreaCount => _areas.Count;
        public int TileCount => _tiles.Count;

        /// <summary>
        /// Level 1, full stamina, the energy shop's free gift, the scene's workers, and the areas
        /// without a level limit activated, with their cells open and their initial goods placed (indices after
        /// itemIndex, which is moved on). Other areas stay locked: the client builds them from
        /// the same tables when they open.
        /// </summary>
        public Scene NewScene(int sceneId, ref ulong itemIndex, long now)
        {
            var sceneRecord = _scenes.FirstOrDefault(r => Int(r, "Scene") == sceneId);
            var workers = sceneRecord.ValueKind == JsonValueKind.Object ? Int(sceneRecord, "Worker") : DefaultWorkers;
            var levelRecord = _levels.FirstOrDefault(r => Int(r, "Id") == sceneId && Int(r, "Level") == 1);
            var stamina = levelRecord.ValueKind == JsonValueKind.Object ? Int(levelRecord, "Limit") : DefaultStamina;

            var scene = new Scene
            {
                SceneId = sceneId,
                Level = 1,
                Action = stamina,
                LastRecoverTime = now,
                WorkerIndex = workers,
                MainTask = new MainTask(),
                DayTask = new DayTask(),
                GameTaskData = new GameTaskData(),
                ShopData = new ShopData(),
                ActionShop = new ActionShop { HighActionFreeFlag = true },
                Sprite = new Sprite(),
                ViceIsland = new ViceIsland()
            };
            for (var id = 1; id <= workers; id++)
            {
                scene.WorkerList.Add(new Worker { Id = id });
            }

            foreach (var area in _areas.Where(r => Int(r, "Scene") == sceneId && Int(r, "LevelLimit") == 0))
            {
                var areaId = Int(area, "Area");
                scene.AreaList.Add(new Area { Id = areaId, State = 0 });
                foreach (var tile in _tiles.Where(r => Int(r, "Area") == areaId))
                {
                    var x = Int(tile, "PosX");
                    var y = Int(tile, "PosY");
                    scene.BlockList.Add(new Block { AreaId = areaId, Pos = new Position { PosX = x, PosY = y }, State = 0 });
                    var goodsId = Int(tile, "InitialItem");
                    if (goodsId > 0)
                    {
                        var item = new Item { Index = ++itemIndex, Id = goodsId, PosList = { $"{x}_{y}" } };
                        // A resource tree starts with all its fellings left (the client keeps them in DigCount).
                        var fellings = _goods.Where(r => Int(r, "Id") == goodsId).Select(r => Int(r, "FellingTimes")).FirstOrDefault();
                        if (fellings > 0)
                        {
                            item.MineResource = new ItemMineResource { DigCount = fellings };
                        }
                        scene.ItemList.Add(item);
                    }
                }
            }

            // An event island (Type 3) belongs to the event whose ActivityScene ids name it.
            if (sceneRecord.ValueKind == JsonValueKind.Object && Int(sceneRecord, "Type") == ActivitySceneType)
            {
                scene.ActId = _activities.Where(r => r.TryGetProperty("ActivityScene", out var ids)
                        && ids.GetString().Split('_').Contains(sceneId.ToString()))
                    .Select(r => Int(r, "Id")).FirstOrDefault();
            }

            return scene;
        }

        /// <summary>
        /// The records of a table; none when the folder or file is missing. A file holding an
        /// object instead of an array is read through its first array property.
        /// </summary>
        private static List<JsonElement> ReadTable(string configDir, string table)
        {
            var path = configDir == null ? null : Path.Combine(configDir, table + ".json");
            if (path == null || !File.Exists(path))
            {
                return new List<JsonElement>();
            }

            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            var root = doc.RootElement;
            if (root.ValueKind == JsonValueKind.Object)
            {
                root = root.EnumerateObject().Select(p => p.Value).FirstOrDefault(v => v.ValueKind == JsonValueKind.Array);
            }

            return root.ValueKind == JsonValueKind.Array
                ? root.EnumerateArray().Select(r => r.Clone()).ToList()
                : new List<JsonElement>();
        }

        private static int Int(JsonElement record, string field)
        {
            return record.TryGetProperty(field, out var value) && value.ValueKind == JsonValueKind.Number
                ? value.GetInt32()
                : 0;
        }
    }
}
