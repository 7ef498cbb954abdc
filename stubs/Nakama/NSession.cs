// Stand-in for the old Nakama Unity client (nakama-unity 0.10.x, for Nakama server 1.x): sessions.
// A token is issued by the NakamaServer and names its user, its expiry and the server that issued
// it; Restore reads those back from the token alone, as the client decodes a JWT. A token of a
// server that is gone (emptied, or another server folder) counts as expired.
using System;
using System.Globalization;

namespace Nakama
{
    /// <summary>An authenticated session: the user id and the token the socket connects with.</summary>
    public interface INSession
    {
        /// <summary>The user id.</summary>
        string Id { get; }

        string Token { get; }

        bool HasExpired(DateTime dateTime);
    }

    /// <summary>A session issued by the server, or restored from a saved token.</summary>
    public sealed class NSession : INSession
    {
        private const string Prefix = "nks1";

        private NSession(string id, DateTime expiresAtUtc, string issuer, string token)
        {
            Id = id;
            ExpiresAtUtc = expiresAtUtc;
            Issuer = issuer;
            Token = token;
        }

        public string Id { get; }

        public string Token { get; }

        internal DateTime ExpiresAtUtc { get; }

        /// <summary>The server that issued the token (changes on NakamaServer.Reset).</summary>
        internal string Issuer { get; }

        /// <summary>Reads a token this server issued. A malformed token throws ArgumentException.</summary>
        public static INSession Restore(string token)
        {
            var parts = token == null ? new string[0] : token.Split('.');
            long expiresMs;
            if (parts.Length != 4 || parts[0] != Prefix || parts[1].Length == 0 ||
                !long.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out expiresMs))
            {
                throw new ArgumentException("Not a session token: " + token, nameof(token));
            }

            var expires = DateTimeOffset.FromUnixTimeMilliseconds(expiresMs).UtcDateTime;
            return new NSession(parts[1], expires, parts[3], token);
        }

        /// <summary>
        /// Past its expiry, or issued by a server that is gone: the server now reached knows none of
        /// its sessions, so the game logs in again.
        /// </summary>
        public bool HasExpired(DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return utc >= ExpiresAtUtc || !NakamaServer.IsCurrentIssuer(Issuer);
        }

        internal static NSession Issue(string userId, DateTime expiresAtUtc, string issuer)
        {
            var ms = new DateTimeOffset(expiresAtUtc, TimeSpan.Zero).ToUnixTimeMilliseconds();
            var token = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", Prefix, userId, ms, issuer);
            return (NSession)Restore(token);
        }
    }
}
