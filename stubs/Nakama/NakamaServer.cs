// Stand-in for the game's Nakama server (Nakama 1.x with the game's runtime functions): it runs in
// this process and keeps its state in one JSON file, in the folder NAKAMA_SERVER_PATH names (by
// default "nakama-server" beside the player's data folder), so every start and every phone (data
// folder) meets the same server. No socket is opened; NManagedClient calls it directly. It keeps
// accounts (device, custom and Facebook ids, with the Facebook friends who play), session tokens,
// the users' own fields, storage records, leaderboards, friends, bans, and the RPCs get_time and
// ban_me. Its clock is the machine's shifted by NAKAMA_CLOCK_OFFSET seconds. The public static
// members are for tests: Reset, Offline, the clock and a few ways to seed or read its state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Nakama
{
    /// <summary>The game server behind NManagedClient, its state kept in a file.</summary>
    public static class NakamaServer
    {
        private static readonly HashSet<NManagedClient> _clients = new HashSet<NManagedClient>();
        private static readonly JsonSerializerSettings FileSettings =
            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, Formatting = Formatting.Indented };

        private static State _state = new State();
        private static string _stateText;
        private static bool _offline;

        /// <summary>
        /// While true, every request fails as if the server could not be reached: Login/Register and
        /// Send answer ErrorCode.Unknown, Connect answers false. Setting it closes every open socket
        /// (OnDisconnect with code 1006).
        /// </summary>
        public static bool Offline
        {
            get { return _offline; }
            set
            {
                _offline = value;
                if (value)
                {
                    foreach (var client in new List<NManagedClient>(_clients))
                    {
                        client.Drop(1006, "Connection lost.");
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the server's clock (get_time, token expiry) from the machine's; at first, and after
        /// a Reset, by the NAKAMA_CLOCK_OFFSET setting (seconds).
        /// </summary>
        public static TimeSpan ClockOffset { get; set; } = SettingClockOffset();

        /// <summary>How long an issued session token lasts (Nakama 1.x default: 60 seconds).</summary>
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromSeconds(60);

        /// <summary>Whether this server (not an emptied or another one) issued tokens under that name.</summary>
        internal static bool IsCurrentIssuer(string issuer)
        {
            return Serve(() => issuer == _state.Issuer);
        }

        /// <summary>The server's current time (UTC).</summary>
        public static DateTime Now
        {
            get { return DateTime.UtcNow + ClockOffset; }
        }

        /// <summary>
        /// Empties the server (its file in the folder the setting now names) and restores the
        /// settings. Tokens issued before no longer connect; open sockets close without an event and
        /// queued callbacks are dropped.
        /// </summary>
        public static void Reset()
        {
            foreach (var client in _clients)
            {
                client.Forget();
            }

            _clients.Clear();
            _state = new State();
            Store();
            _offline = false;
            ClockOffset = SettingClockOffset();
        }

        /// <summary>
        /// Carries out a request on the state in the server's file, which another start or phone may
        /// have changed, and writes the file back if the request changed the state.
        /// </summary>
        internal static T Serve<T>(Func<T> request)
        {
            Load();
            var result = request();
            Store();
            return result;
        }

        /// <summary>Creates a device account and returns its user id.</summary>
        public static string CreateUser(string deviceId, string fullname = "", string metadata = "{}")
        {
            return Serve(() =>
            {
                var account = Register(AuthKind.Device, deviceId);
                account.Fullname = fullname ?? string.Empty;
                account.Metadata = metadata ?? "{}";
                return account.Id;
            });
        }

        /// <summary>The user id that owns the device id, or null.</summary>
        public static string FindUserByDevice(string deviceId)
        {
            return Serve(() => Owner(_state.DeviceOwners, deviceId));
        }

        /// <summary>The user id linked to the Facebook id, or null.</summary>
        public static string FindUserByFacebook(string facebookId)
        {
            return Serve(() => Owner(_state.FacebookOwners, facebookId));
        }

        /// <summary>A copy of the user's own fields, or null for an unknown user.</summary>
        public static INSelf GetSelf(string userId)
        {
            return Serve(() => userId != null && _state.Accounts.TryGetValue(userId, out var account) ? account.ToSelf() : null);
        }

        /// <summary>Writes a leaderboard record for the user, as a Best write does.</summary>
        public static void WriteLeaderboardRecord(string leaderboardId, string userId, long score,
            string location = "", string metadata = "{}")
        {
            Serve(() => HandleLeaderboardWrite(userId, leaderboardId, score, location, metadata));
        }

        /// <summary>The user's record on the leaderboard (with its rank), or null.</summary>
        public static INLeaderboardRecord GetLeaderboardRecord(string leaderboardId, string userId)
        {
            return Serve(() => leaderboardId != null && _state.Leaderboards.TryGetValue(leaderboardId, out var board)
                ? Ranked(board).Find(r => r.OwnerId == userId)
                : null);
        }

        /// <summary>The value of the user's storage record, or null.</summary>
        public static string ReadStorage(string userId, string bucket, string collection, string record)
        {
            return Serve(() => _state.Storage.TryGetValue(StorageKey(userId, bucket, collection, record), out var value) ? value : null);
        }

        /// <summary>Writes the user's storage record (the value must be a JSON object).</summary>
        public static void WriteStorage(string userId, string bucket, string collection, string record, string value)
        {
            Serve(() => HandleStorageWrite(userId, new List<string[]> { new[] { bucket, collection, record, value } }));
        }

        /// <summary>The payloads of the user's ban_me calls, oldest first.</summary>
        public static IList<string> GetBans(string userId)
        {
            return Serve(() => userId != null && _state.Bans.TryGetValue(userId, out var bans)
                ? new List<string>(bans)
                : new List<string>());
        }

        internal static void Track(NManagedClient client)
        {
            _clients.Add(client);
        }

        internal static INSession HandleAuthenticate(NAuthenticateMessage message, bool create)
        {
            if (_offline)
            {
                throw new NakamaServerException(ErrorCode.Unknown, "The server cannot be reached (offline).");
            }

            if (message == null || string.IsNullOrEmpty(message.Id))
            {
                throw new NakamaServerException(ErrorCode.BadInput, "An id is required.");
            }

            Account account;
            if (create)
            {
                account = Register(message.Kind, message.Id);
            }
            else
            {
                var userId = Owner(Owners(message.Kind), IdentityOf(message.Kind, message.Id));
                if (userId == null)
                {
                    throw new NakamaServerException(ErrorCode.UserNotFound, "User account not found.");
                }

                account = _state.Accounts[userId];
            }

            if (message.Kind == AuthKind.Facebook)
            {
                ImportFacebookFriends(account, message.Id);
            }

            return NSession.Issue(account.Id, Now + TokenLifetime, _state.Issuer);
        }

        /// <summary>The user id if the session may open a socket, or null.</summary>
        internal static string HandleConnect(INSession session)
        {
            var nSession = session as NSession;
            if (_offline || nSession == null || nSession.Issuer != _state.Issuer ||
                !_state.Accounts.ContainsKey(nSession.Id) || Now >= nSession.ExpiresAtUtc)
            {
                return null;
            }

            return nSession.Id;
        }

        internal static INSelf HandleSelfFetch(string userId)
        {
            return RequireAccount(userId).ToSelf();
        }

        internal static bool HandleSelfUpdate(string userId, string fullname, string avatarUrl, string location,
            string metadata)
        {
            var account = RequireAccount(userId);
            if (metadata != null)
            {
                RequireJsonObject(metadata, "Metadata");
            }

            account.Fullname = fullname ?? account.Fullname;
            account.AvatarUrl = avatarUrl ?? account.AvatarUrl;
            account.Location = location ?? account.Location;
            account.Metadata = metadata ?? account.Metadata;
            return true;
        }

        internal static bool HandleLink(string userId, AuthKind kind, string id)
        {
            var account = RequireAccount(userId);
            if (string.IsNullOrEmpty(id))
            {
                throw new NakamaServerException(ErrorCode.BadInput, "An id is required.");
            }

            var identity = IdentityOf(kind, id);
            var owners = Owners(kind);
            var owner = Owner(owners, identity);
            if (owner != null && owner != userId)
            {
                throw new NakamaServerException(ErrorCode.UserLinkInuse, "The id is linked to another user.");
            }

            if (kind == AuthKind.Facebook)
            {
                if (account.FacebookId != null)
                {
                    _state.FacebookOwners.Remove(account.FacebookId);
                }

                account.FacebookId = identity;
                ImportFacebookFriends(account, id);
            }
            else if (!account.DeviceIds.Contains(identity))
            {
                account.DeviceIds.Add(identity);
            }

            owners[identity] = userId;
            return true;
        }

        internal static bool HandleUnlinkFacebook(string userId, string facebookId)
        {
            var account = RequireAccount(userId);
            if (string.IsNullOrEmpty(facebookId) || account.FacebookId != facebookId)
            {
                throw new NakamaServerException(ErrorCode.UserUnlinkDisallowed, "The Facebook id is not linked.");
            }

            if (account.DeviceIds.Count == 0 && account.CustomId == null)
            {
                throw new NakamaServerException(ErrorCode.UserUnlinkDisallowed,
                    "The user would have no way to log in.");
            }

            _state.FacebookOwners.Remove(facebookId);
            account.FacebookId = null;
            return true;
        }

        internal static INResultSet<INLeaderboardRecord> HandleLeaderboardWrite(string userId, string leaderboardId,
            long best, string location, string metadata)
        {
            RequireAccount(userId);
            if (string.IsNullOrEmpty(leaderboardId))
            {
                throw new NakamaServerException(ErrorCode.BadInput, "A leaderboard id is required.");
            }

            if (metadata != null)
            {
                RequireJsonObject(metadata, "Metadata");
            }

            Dictionary<string, BoardRecord> board;
            if (!_state.Leaderboards.TryGetValue(leaderboardId, out board))
            {
                board = new Dictionary<string, BoardRecord>();
                _state.Leaderboards[leaderboardId] = board;
            }

            BoardRecord record;
            if (!board.TryGetValue(userId, out record))
            {
                record = new BoardRecord { OwnerId = userId, Score = best, Sequence = ++_state.Sequence };
                board[userId] = record;
            }
            else if (best > record.Score)
            {
                record.Score = best;
                record.Sequence = ++_state.Sequence;
            }

            record.Location = location ?? record.Location;
            record.Metadata = metadata ?? record.Metadata;

            var ranked = Ranked(board);
            var written = ranked.Find(r => r.OwnerId == userId);
            return new NResultSet<INLeaderboardRecord>(new List<INLeaderboardRecord> { written }, null);
        }

        internal static INResultSet<INLeaderboardRecord> HandleLeaderboardList(string leaderboardId, long limit,
            IList<string> ownerIds, INCursor cursor)
        {
            if (limit == 0)
            {
                limit = 10;
            }

            if (limit < 10 || limit > 100)
            {
                throw new NakamaServerException(ErrorCode.BadInput, "Limit must be between 10 and 100.");
            }

            var offset = 0;
            if (cursor != null)
            {
                var nCursor = cursor as NCursor;
                if (nCursor == null)
                {
                    throw new NakamaServerException(ErrorCode.BadInput, "Invalid cursor.");
                }

                offset = nCursor.Offset;
            }

            Dictionary<string, BoardRecord> board;
            var ranked = _state.Leaderboards.TryGetValue(leaderboardId ?? string.Empty, out board)
                ? Ranked(board)
                : new List<NLeaderboardRecord>();
            if (ownerIds != null && ownerIds.Count > 0)
            {
                var owners = new HashSet<string>(ownerIds);
                ranked = ranked.FindAll(r => owners.Contains(r.OwnerId));
            }

            var page = new List<INLeaderboardRecord>();
            for (var i = offset; i < ranked.Count && page.Count < limit; i++)
            {
                page.Add(ranked[i]);
            }

            var next = offset + page.Count;
            return new NResultSet<INLeaderboardRecord>(page, next < ranked.Count ? new NCursor(next) : null);
        }

        internal static INResultSet<INFriend> HandleFriendsList(string userId)
        {
            var friends = new List<INFriend>();
            foreach (var pair in RequireAccount(userId).Friends)
            {
                Account friend;
                if (_state.Accounts.TryGetValue(pair.Key, out friend))
                {
                    friends.Add(new NFriend
                    {
                        State = pair.Value,
                        Id = friend.Id,
                        Fullname = friend.Fullname,
                        Metadata = friend.Metadata
                    });
                }
            }

            return new NResultSet<INFriend>(friends, null);
        }

        internal static INResultSet<INStorageKey> HandleStorageWrite(string userId, IList<string[]> writes)
        {
            RequireAccount(userId);
            foreach (var write in writes)
            {
                if (string.IsNullOrEmpty(write[0]) || string.IsNullOrEmpty(write[1]) || string.IsNullOrEmpty(write[2]))
                {
                    throw new NakamaServerException(ErrorCode.BadInput, "Bucket, collection and record are required.");
                }

                RequireJsonObject(write[3], "Value");
            }

            var keys = new List<INStorageKey>();
            foreach (var write in writes)
            {
                _state.Storage[StorageKey(userId, write[0], write[1], write[2])] = write[3];
                keys.Add(new NStorageKey { Record = write[2] });
            }

            return new NResultSet<INStorageKey>(keys, null);
        }

        /// <summary>Records are owner-read: another user's records are left out.</summary>
        internal static INResultSet<INStorageData> HandleStorageFetch(string userId, IList<string[]> keys)
        {
            RequireAccount(userId);
            var data = new List<INStorageData>();
            foreach (var key in keys)
            {
                string value;
                if (key[3] == userId && _state.Storage.TryGetValue(StorageKey(key[3], key[0], key[1], key[2]), out value))
                {
                    data.Add(new NStorageData { Record = key[2], Value = value });
                }
            }

            return new NResultSet<INStorageData>(data, null);
        }

        internal static INRuntimeRpc HandleRpc(string userId, string id, string payload)
        {
            RequireAccount(userId);
            string answer;
            switch (id)
            {
                case "get_time":
                    answer = new DateTimeOffset(Now).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
                    break;
                case "ban_me":
                    List<string> bans;
                    if (!_state.Bans.TryGetValue(userId, out bans))
                    {
                        bans = new List<string>();
                        _state.Bans[userId] = bans;
                    }

                    bans.Add(payload ?? string.Empty);
                    answer = "success";
                    break;
                default:
                    throw new NakamaServerException(ErrorCode.RuntimeFunctionNotFound,
                        "Runtime function not found: " + id);
            }

            return new NRuntimeRpc { Id = id, Payload = answer };
        }

        /// <summary>
        /// Makes the user's Facebook friends who play here (their Facebook id linked to an account)
        /// friends of the account, both ways; Facebook tells them to the token's holder.
        /// </summary>
        private static void ImportFacebookFriends(Account account, string token)
        {
            foreach (var facebookId in FB.FriendIds(token))
            {
                var friendId = Owner(_state.FacebookOwners, facebookId);
                if (friendId != null && friendId != account.Id)
                {
                    account.Friends[friendId] = FriendState.Friend;
                    _state.Accounts[friendId].Friends[account.Id] = FriendState.Friend;
                }
            }
        }

        private static Account Register(AuthKind kind, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new NakamaServerException(ErrorCode.BadInput, "An id is required.");
            }

            var identity = IdentityOf(kind, id);
            var owners = Owners(kind);
            if (Owner(owners, identity) != null)
            {
                throw new NakamaServerException(ErrorCode.UserRegisterInuse, "The id is already registered.");
            }

            var account = new Account { Id = Guid.NewGuid().ToString() };
            switch (kind)
            {
                case AuthKind.Device:
                    account.DeviceIds.Add(identity);
                    break;
                case AuthKind.Custom:
                    account.CustomId = identity;
                    break;
                default:
                    account.FacebookId = identity;
                    break;
            }

            owners[identity] = account.Id;
            _state.Accounts[account.Id] = account;
            return account;
        }

        /// <summary>The id an authentication names: a Facebook token is turned into the Facebook id.</summary>
        private static string IdentityOf(AuthKind kind, string id)
        {
            if (kind != AuthKind.Facebook)
            {
                return id;
            }

            // The Facebook stand-in's access token is the user's Facebook id.
            var facebookId = id;
            if (string.IsNullOrEmpty(facebookId))
            {
                throw new NakamaServerException(ErrorCode.AuthError, "The Facebook token was not accepted.");
            }

            return facebookId;
        }

        private static Dictionary<string, string> Owners(AuthKind kind)
        {
            switch (kind)
            {
                case AuthKind.Device:
                    return _state.DeviceOwners;
                case AuthKind.Custom:
                    return _state.CustomOwners;
                default:
                    return _state.FacebookOwners;
            }
        }

        private static string Owner(Dictionary<string, string> owners, string id)
        {
            string userId;
            return id != null && owners.TryGetValue(id, out userId) ? userId : null;
        }

        private static Account RequireAccount(string userId)
        {
            Account account;
            if (userId == null || !_state.Accounts.TryGetValue(userId, out account))
            {
                throw new NakamaServerException(ErrorCode.UserNotFound, "User account not found.");
            }

            return account;
        }

        private static void RequireJsonObject(string json, string what)
        {
            bool isObject;
            try
            {
                isObject = json != null && JToken.Parse(json) is JObject;
            }
            catch (JsonException)
            {
                isObject = false;
            }

            if (!isObject)
            {
                throw new NakamaServerException(ErrorCode.BadInput, what + " must be a JSON object.");
            }
        }

        /// <summary>Best score first; equal scores by who reached them first. Rank is the 0-based index.</summary>
        private static List<NLeaderboardRecord> Ranked(Dictionary<string, BoardRecord> board)
        {
            var records = new List<BoardRecord>(board.Values);
            records.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : a.Sequence.CompareTo(b.Sequence));
            var ranked = new List<NLeaderboardRecord>();
            for (var i = 0; i < records.Count; i++)
            {
                ranked.Add(new NLeaderboardRecord
                {
                    OwnerId = records[i].OwnerId,
                    Rank = i,
                    Score = records[i].Score,
                    Location = records[i].Location ?? string.Empty,
                    Metadata = records[i].Metadata ?? "{}"
                });
            }

            return ranked;
        }

        /// <summary>Reads the server's file, unless it is as this process last read or wrote it.</summary>
        private static void Load()
        {
            var path = StatePath();
            var text = File.Exists(path) ? File.ReadAllText(path) : null;
            if (text != _stateText)
            {
                _state = text == null ? new State() : JsonConvert.DeserializeObject<State>(text, FileSettings);
                _stateText = text;
            }
        }

        /// <summary>Writes the state to the server's file if it changed, as a whole.</summary>
        private static void Store()
        {
            var text = JsonConvert.SerializeObject(_state, FileSettings);
            if (text != _stateText)
            {
                var path = StatePath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path + "." + Environment.ProcessId, text);
                File.Move(path + "." + Environment.ProcessId, path, true);
                _stateText = text;
            }
        }

        private static string StatePath()
        {
            var folder = Environment.GetEnvironmentVariable("NAKAMA_SERVER_PATH");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Application.persistentDataPath, "..", "nakama-server");
            }

            return Path.GetFullPath(Path.Combine(folder, "server.json"));
        }

        private static TimeSpan SettingClockOffset()
        {
            double seconds;
            double.TryParse(Environment.GetEnvironmentVariable("NAKAMA_CLOCK_OFFSET"), NumberStyles.Float,
                CultureInfo.InvariantCulture, out seconds);
            return TimeSpan.FromSeconds(seconds);
        }

        private static string StorageKey(string userId, string bucket, string collection, string record)
        {
            return string.Join("\u0000", userId, bucket, collection, record);
        }

        /// <summary>What the server keeps in its file.</summary>
        private sealed class State
        {
            public string Issuer = Guid.NewGuid().ToString("N");
            public long Sequence;
            public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
            public Dictionary<string, string> DeviceOwners = new Dictionary<string, string>();
            public Dictionary<string, string> CustomOwners = new Dictionary<string, string>();
            public Dictionary<string, string> FacebookOwners = new Dictionary<string, string>();
            public Dictionary<string, string> Storage = new Dictionary<string, string>();
            public Dictionary<string, Dictionary<string, BoardRecord>> Leaderboards =
                new Dictionary<string, Dictionary<string, BoardRecord>>();
            public Dictionary<string, List<string>> Bans = new Dictionary<string, List<string>>();
        }

        private sealed class Account
        {
            public List<string> DeviceIds = new List<string>();
            public Dictionary<string, FriendState> Friends = new Dictionary<string, FriendState>();
            public string Id;
            public string CustomId;
            public string FacebookId;
            public string Fullname = string.Empty;
            public string AvatarUrl = string.Empty;
            public string Location = string.Empty;
            public string Metadata = "{}";

            public INSelf ToSelf()
            {
                return new NSelf
                {
                    Fullname = Fullname,
                    AvatarUrl = AvatarUrl,
                    Location = Location,
                    Metadata = Metadata,
                    FacebookId = FacebookId ?? string.Empty
                };
            }
        }

        private sealed class BoardRecord
        {
            public string OwnerId;
            public long Score;
            public long Sequence;
            public string Location;
            public string Metadata;
        }
    }
}
