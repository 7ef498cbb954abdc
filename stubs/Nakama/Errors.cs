// Stand-in for the old Nakama Unity client (nakama-unity 0.10.x, for Nakama server 1.x): error
// codes, errors and the events the client raises (disconnect, notification).
using System;

namespace Nakama
{
    /// <summary>Error codes of the server's answers.</summary>
    public enum ErrorCode
    {
        /// <summary>A request that never reached the server (offline, or the socket is closed).</summary>
        Unknown,
        RuntimeException,
        BadInput,
        AuthError,
        UserNotFound,
        UserRegisterInuse,
        UserLinkInuse,
        UserUnlinkDisallowed,
        RuntimeFunctionNotFound
    }

    /// <summary>An error answered to a request.</summary>
    public interface INError
    {
        ErrorCode Code { get; }

        string Message { get; }
    }

    /// <summary>Raised when the socket closes; 1000 is a normal close.</summary>
    public interface INDisconnectEvent
    {
        int Code { get; }

        string Reason { get; }
    }

    /// <summary>A notification pushed by the server to a connected user.</summary>
    public interface INNotification
    {
        long Code { get; }

        string Subject { get; }

        string Content { get; }

        string SenderId { get; }

        /// <summary>Milliseconds since the Unix epoch.</summary>
        long CreatedAt { get; }

        /// <summary>Milliseconds since the Unix epoch.</summary>
        long ExpiresAt { get; }
    }

    internal sealed class NError : INError
    {
        public NError(ErrorCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public ErrorCode Code { get; }

        public string Message { get; }
    }

    internal sealed class NDisconnectEvent : INDisconnectEvent
    {
        public NDisconnectEvent(int code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public int Code { get; }

        public string Reason { get; }
    }

    /// <summary>Thrown inside the server; the client turns it into an INError.</summary>
    internal sealed class NakamaServerException : Exception
    {
        public NakamaServerException(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }

        public ErrorCode Code { get; }
    }
}
