// Stand-in for the old Nakama Unity client (nakama-unity 0.10.x, for Nakama server 1.x): the
// client settings and their builder. Nothing goes on the network: NManagedClient talks to the
// in-process NakamaServer, so these settings are only kept.
namespace Nakama
{
    /// <summary>How the client reaches the server.</summary>
    public enum TransportType
    {
        WebSocket
    }

    /// <summary>The client settings, made by NClient.Builder and wrapped by NManagedClient.</summary>
    public sealed class NClient
    {
        private NClient()
        {
        }

        internal string ServerKey { get; private set; }

        internal TransportType Transport { get; private set; }

        internal string Host { get; private set; }

        internal uint Port { get; private set; }

        internal bool Ssl { get; private set; }

        internal bool Trace { get; private set; }

        internal uint Timeout { get; private set; }

        internal uint ConnectTimeout { get; private set; }

        /// <summary>Builds the client settings.</summary>
        public sealed class Builder
        {
            private readonly NClient _client = new NClient();

            public Builder(string serverKey, TransportType transport)
            {
                _client.ServerKey = serverKey;
                _client.Transport = transport;
                _client.Host = "127.0.0.1";
                _client.Port = 7350;
            }

            public Builder Host(string host)
            {
                _client.Host = host;
                return this;
            }

            public Builder Port(uint port)
            {
                _client.Port = port;
                return this;
            }

            public Builder SSL(bool enable)
            {
                _client.Ssl = enable;
                return this;
            }

            public Builder Trace(bool enable)
            {
                _client.Trace = enable;
                return this;
            }

            public Builder Timeout(uint milliseconds)
            {
                _client.Timeout = milliseconds;
                return this;
            }

            public Builder ConnectTimeout(uint milliseconds)
            {
                _client.ConnectTimeout = milliseconds;
                return this;
            }

            public NClient Build()
            {
                return (NClient)_client.MemberwiseClone();
            }
        }
    }
}
