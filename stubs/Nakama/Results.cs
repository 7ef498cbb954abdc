// Stand-in for the old Nakama Unity client (nakama-unity 0.10.x, for Nakama server 1.x): the
// results that requests answer with. The server fills them with copies, so a result does not
// change after it is delivered.
using System.Collections.Generic;

namespace Nakama
{
    /// <summary>A page of results, with a cursor to the next page (null when there is none).</summary>
    public interface INResultSet<T>
    {
        IList<T> Results { get; }

        INCursor Cursor { get; }
    }

    /// <summary>An opaque position in a listing, passed back to get the next page.</summary>
    public interface INCursor
    {
    }

    /// <summary>The signed-in user's own account.</summary>
    public interface INSelf
    {
        string Fullname { get; }

        string AvatarUrl { get; }

        string Location { get; }

        string Metadata { get; }

        string FacebookId { get; }
    }

    /// <summary>One record of a leaderboard. Rank is 0-based over the whole leaderboard.</summary>
    public interface INLeaderboardRecord
    {
        string OwnerId { get; }

        long Rank { get; }

        long Score { get; }

        string Location { get; }

        string Metadata { get; }
    }

    /// <summary>The relationship with another user.</summary>
    public enum FriendState
    {
        Friend,
        Invite,
        Invited,
        Blocked
    }

    /// <summary>A user in the friends list.</summary>
    public interface INFriend
    {
        FriendState State { get; }

        string Id { get; }

        string Fullname { get; }

        string Metadata { get; }
    }

    /// <summary>A stored record.</summary>
    public interface INStorageData
    {
        string Record { get; }

        string Value { get; }
    }

    /// <summary>The key of a written record.</summary>
    public interface INStorageKey
    {
        string Record { get; }
    }

    /// <summary>The answer of a runtime RPC.</summary>
    public interface INRuntimeRpc
    {
        string Id { get; }

        string Payload { get; }
    }

    internal sealed class NResultSet<T> : INResultSet<T>
    {
        public NResultSet(IList<T> results, INCursor cursor)
        {
            Results = results;
            Cursor = cursor;
        }

        public IList<T> Results { get; }

        public INCursor Cursor { get; }
    }

    internal sealed class NCursor : INCursor
    {
        public NCursor(int offset)
        {
            Offset = offset;
        }

        public int Offset { get; }
    }

    internal sealed class NSelf : INSelf
    {
        public string Fullname { get; set; }

        public string AvatarUrl { get; set; }

        public string Location { get; set; }

        public string Metadata { get; set; }

        public string FacebookId { get; set; }
    }

    internal sealed class NLeaderboardRecord : INLeaderboardRecord
    {
        public string OwnerId { get; set; }

        public long Rank { get; set; }

        public long Score { get; set; }

        public string Location { get; set; }

        public string Metadata { get; set; }
    }

    internal sealed class NFriend : INFriend
    {
        public FriendState State { get; set; }

        public string Id { get; set; }

        public string Fullname { get; set; }

        public string Metadata { get; set; }
    }

    internal sealed class NStorageData : INStorageData
    {
        public string Record { get; set; }

        public string Value { get; set; }
    }

    internal sealed class NStorageKey : INStorageKey
    {
        public string Record { get; set; }
    }

    internal sealed class NRuntimeRpc : INRuntimeRpc
    {
        public string Id { get; set; }

        public string Payload { get; set; }
    }
}
