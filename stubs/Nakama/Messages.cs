// Stand-in for the old Nakama Unity client (nakama-unity 0.10.x, for Nakama server 1.x): the
// request messages and their builders. A message only carries its data; NManagedClient hands it
// to the NakamaServer, which answers it.
using System.Collections.Generic;

namespace Nakama
{
    /// <summary>A request whose answer is of type T.</summary>
    public interface INCollatedMessage<T>
    {
    }

    /// <summary>A login or register request.</summary>
    public interface INAuthenticateMessage
    {
    }

    /// <summary>How the server answers a request for the signed-in user.</summary>
    internal interface IServerRequest<T>
    {
        T Execute(string userId);
    }

    internal enum AuthKind
    {
        Device,
        Facebook,
        Custom
    }

    /// <summary>Authenticates by device id, Facebook access token or custom id.</summary>
    public sealed class NAuthenticateMessage : INAuthenticateMessage
    {
        private NAuthenticateMessage(AuthKind kind, string id)
        {
            Kind = kind;
            Id = id;
        }

        internal AuthKind Kind { get; }

        /// <summary>The device id, custom id or Facebook access token.</summary>
        internal string Id { get; }

        public static NAuthenticateMessage Device(string id)
        {
            return new NAuthenticateMessage(AuthKind.Device, id);
        }

        public static NAuthenticateMessage Facebook(string oauthToken)
        {
            return new NAuthenticateMessage(AuthKind.Facebook, oauthToken);
        }

        public static NAuthenticateMessage Custom(string id)
        {
            return new NAuthenticateMessage(AuthKind.Custom, id);
        }
    }

    /// <summary>Fetches the signed-in user's account.</summary>
    public sealed class NSelfFetchMessage : INCollatedMessage<INSelf>, IServerRequest<INSelf>
    {
        private NSelfFetchMessage()
        {
        }

        public static NSelfFetchMessage Default()
        {
            return new NSelfFetchMessage();
        }

        INSelf IServerRequest<INSelf>.Execute(string userId)
        {
            return NakamaServer.HandleSelfFetch(userId);
        }
    }

    /// <summary>Changes the given fields of the signed-in user's account.</summary>
    public sealed class NSelfUpdateMessage : INCollatedMessage<bool>, IServerRequest<bool>
    {
        private string _fullname;
        private string _avatarUrl;
        private string _location;
        private string _metadata;

        private NSelfUpdateMessage()
        {
        }

        bool IServerRequest<bool>.Execute(string userId)
        {
            return NakamaServer.HandleSelfUpdate(userId, _fullname, _avatarUrl, _location, _metadata);
        }

        /// <summary>Builds a self update; fields not set are left unchanged.</summary>
        public sealed class Builder
        {
            private readonly NSelfUpdateMessage _message = new NSelfUpdateMessage();

            public Builder Fullname(string fullname)
            {
                _message._fullname = fullname;
                return this;
            }

            public Builder AvatarUrl(string avatarUrl)
            {
                _message._avatarUrl = avatarUrl;
                return this;
            }

            public Builder Location(string location)
            {
                _message._location = location;
                return this;
            }

            public Builder Metadata(string metadata)
            {
                _message._metadata = metadata;
                return this;
            }

            public NSelfUpdateMessage Build()
            {
                return (NSelfUpdateMessage)_message.MemberwiseClone();
            }
        }
    }

    /// <summary>Links a Facebook account or a device id to the signed-in user.</summary>
    public sealed class NSelfLinkMessage : INCollatedMessage<bool>, IServerRequest<bool>
    {
        private readonly AuthKind _kind;
        private readonly string _id;

        private NSelfLinkMessage(AuthKind kind, string id)
        {
            _kind = kind;
            _id = id;
        }

        public static NSelfLinkMessage Facebook(string oauthToken)
        {
            return new NSelfLinkMessage(AuthKind.Facebook, oauthToken);
        }

        public static NSelfLinkMessage Device(string id)
        {
            return new NSelfLinkMessage(AuthKind.Device, id);
        }

        bool IServerRequest<bool>.Execute(string userId)
        {
            return NakamaServer.HandleLink(userId, _kind, _id);
        }
    }

    /// <summary>Unlinks a Facebook id from the signed-in user.</summary>
    public sealed class NSelfUnlinkMessage : INCollatedMessage<bool>, IServerRequest<bool>
    {
        private readonly string _facebookId;

        private NSelfUnlinkMessage(string facebookId)
        {
            _facebookId = facebookId;
        }

        public static NSelfUnlinkMessage Facebook(string id)
        {
            return new NSelfUnlinkMessage(id);
        }

        bool IServerRequest<bool>.Execute(string userId)
        {
            return NakamaServer.HandleUnlinkFacebook(userId, _facebookId);
        }
    }

    /// <summary>Writes the signed-in user's record to a leaderboard.</summary>
    public sealed class NLeaderboardRecordWriteMessage :
        INCollatedMessage<INResultSet<INLeaderboardRecord>>, IServerRequest<INResultSet<INLeaderboardRecord>>
    {
        private string _leaderboardId;
        private long _best;
        private string _location;
        private string _metadata;

        private NLeaderboardRecordWriteMessage()
        {
        }

        INResultSet<INLeaderboardRecord> IServerRequest<INResultSet<INLeaderboardRecord>>.Execute(string userId)
        {
            return NakamaServer.HandleLeaderboardWrite(userId, _leaderboardId, _best, _location, _metadata);
        }

        /// <summary>Builds a leaderboard write.</summary>
        public sealed class Builder
        {
            private readonly NLeaderboardRecordWriteMessage _message = new NLeaderboardRecordWriteMessage();

            public Builder(string leaderboardId)
            {
                _message._leaderboardId = leaderboardId;
            }

            /// <summary>Keeps the higher of this score and the one already recorded.</summary>
            public Builder Best(long score)
            {
                _message._best = score;
                return this;
            }

            public Builder Location(string location)
            {
                _message._location = location;
                return this;
            }

            public Builder Metadata(string metadata)
            {
                _message._metadata = metadata;
                return this;
            }

            public NLeaderboardRecordWriteMessage Build()
            {
                return (NLeaderboardRecordWriteMessage)_message.MemberwiseClone();
            }
        }
    }

    /// <summary>Lists a leaderboard's records, best first.</summary>
    public sealed class NLeaderboardRecordsListMessage :
        INCollatedMessage<INResultSet<INLeaderboardRecord>>, IServerRequest<INResultSet<INLeaderboardRecord>>
    {
        private string _leaderboardId;
        private long _limit = 10;
        private List<string> _ownerIds;
        private INCursor _cursor;

        private NLeaderboardRecordsListMessage()
        {
        }

        INResultSet<INLeaderboardRecord> IServerRequest<INResultSet<INLeaderboardRecord>>.Execute(string userId)
        {
            return NakamaServer.HandleLeaderboardList(_leaderboardId, _limit, _ownerIds, _cursor);
        }

        /// <summary>Builds a leaderboard listing; the builder may be reused (e.g. with a cursor).</summary>
        public sealed class Builder
        {
            private readonly NLeaderboardRecordsListMessage _message = new NLeaderboardRecordsListMessage();

            public Builder(string leaderboardId)
            {
                _message._leaderboardId = leaderboardId;
            }

            /// <summary>Records per page, 1 to 100 (10 when not set).</summary>
            public Builder Limit(long limit)
            {
                _message._limit = limit;
                return this;
            }

            public Builder FilterByOwnerIds(IList<string> ownerIds)
            {
                _message._ownerIds = ownerIds == null ? null : new List<string>(ownerIds);
                return this;
            }

            public Builder Cursor(INCursor cursor)
            {
                _message._cursor = cursor;
                return this;
            }

            public NLeaderboardRecordsListMessage Build()
            {
                return (NLeaderboardRecordsListMessage)_message.MemberwiseClone();
            }
        }
    }

    /// <summary>Lists the signed-in user's friends.</summary>
    public sealed class NFriendsListMessage : INCollatedMessage<INResultSet<INFriend>>, IServerRequest<INResultSet<INFriend>>
    {
        private NFriendsListMessage()
        {
        }

        public static NFriendsListMessage Default()
        {
            return new NFriendsListMessage();
        }

        INResultSet<INFriend> IServerRequest<INResultSet<INFriend>>.Execute(string userId)
        {
            return NakamaServer.HandleFriendsList(userId);
        }
    }

    /// <summary>Writes storage records of the signed-in user (owner read, owner write).</summary>
    public sealed class NStorageWriteMessage : INCollatedMessage<INResultSet<INStorageKey>>, IServerRequest<INResultSet<INStorageKey>>
    {
        private List<string[]> _writes = new List<string[]>();

        private NStorageWriteMessage()
        {
        }

        INResultSet<INStorageKey> IServerRequest<INResultSet<INStorageKey>>.Execute(string userId)
        {
            return NakamaServer.HandleStorageWrite(userId, _writes);
        }

        /// <summary>Builds a storage write of one or more records.</summary>
        public sealed class Builder
        {
            private readonly List<string[]> _writes = new List<string[]>();

            /// <summary>Adds a record; the value must be a JSON object.</summary>
            public Builder Write(string bucket, string collection, string record, string value)
            {
                _writes.Add(new[] { bucket, collection, record, value });
                return this;
            }

            public NStorageWriteMessage Build()
            {
                return new NStorageWriteMessage { _writes = new List<string[]>(_writes) };
            }
        }
    }

    /// <summary>Fetches storage records.</summary>
    public sealed class NStorageFetchMessage : INCollatedMessage<INResultSet<INStorageData>>, IServerRequest<INResultSet<INStorageData>>
    {
        private List<string[]> _keys = new List<string[]>();

        private NStorageFetchMessage()
        {
        }

        INResultSet<INStorageData> IServerRequest<INResultSet<INStorageData>>.Execute(string userId)
        {
            return NakamaServer.HandleStorageFetch(userId, _keys);
        }

        /// <summary>Builds a storage fetch of one or more records.</summary>
        public sealed class Builder
        {
            private readonly List<string[]> _keys = new List<string[]>();

            /// <summary>Adds the record of the given owner; only the owner may read it.</summary>
            public Builder Fetch(string bucket, string collection, string record, string userId)
            {
                _keys.Add(new[] { bucket, collection, record, userId });
                return this;
            }

            public NStorageFetchMessage Build()
            {
                return new NStorageFetchMessage { _keys = new List<string[]>(_keys) };
            }
        }
    }

    /// <summary>Calls a server runtime function.</summary>
    public sealed class NRuntimeRpcMessage : INCollatedMessage<INRuntimeRpc>, IServerRequest<INRuntimeRpc>
    {
        private string _id;
        private string _payload;

        private NRuntimeRpcMessage()
        {
        }

        INRuntimeRpc IServerRequest<INRuntimeRpc>.Execute(string userId)
        {
            return NakamaServer.HandleRpc(userId, _id, _payload);
        }

        /// <summary>Builds a runtime RPC call.</summary>
        public sealed class Builder
        {
            private readonly NRuntimeRpcMessage _message = new NRuntimeRpcMessage();

            public Builder(string id)
            {
                _message._id = id;
            }

            public Builder Payload(string payload)
            {
                _message._payload = payload;
                return this;
            }

            public NRuntimeRpcMessage Build()
            {
                return (NRuntimeRpcMessage)_message.MemberwiseClone();
            }
        }
    }
}
