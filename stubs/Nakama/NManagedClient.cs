// Stand-in for the old Nakama Unity client (nakama-unity 0.10.x, for Nakama server 1.x): the
// managed client. It talks to the NakamaServer in this process (no socket is opened).
// As with the real client, every callback (success, error, OnDisconnect, OnNotification) is queued
// and runs only when the game calls ExecuteActions.
using System;
using System.Collections.Generic;

namespace Nakama
{
    /// <summary>A client whose callbacks run on the caller's thread, from ExecuteActions.</summary>
    public sealed class NManagedClient
    {
        private readonly NClient _client;
        private readonly Queue<Action> _actions = new Queue<Action>();
        private readonly object _lock = new object();

        public NManagedClient(NClient client)
        {
            _client = client;
            NakamaServer.Track(this);
        }

        /// <summary>Errors the server sends outside an answer to a request.</summary>
        public Action<INError> OnError { get; set; }

        public Action<INDisconnectEvent> OnDisconnect { get; set; }

        public Action<INNotification> OnNotification { get; set; }

        /// <summary>True while the socket is open (from Connect's success until a disconnect).</summary>
        public bool Connected
        {
            get { return ConnectedUserId != null; }
        }

        /// <summary>The user of the open socket, or null.</summary>
        internal string ConnectedUserId { get; private set; }

        public void Login(INAuthenticateMessage message, Action<INSession> callback, Action<INError> errback)
        {
            Authenticate(message, false, callback, errback);
        }

        public void Register(INAuthenticateMessage message, Action<INSession> callback, Action<INError> errback)
        {
            Authenticate(message, true, callback, errback);
        }

        /// <summary>Opens the socket with the session; the callback says whether it worked.</summary>
        public void Connect(INSession session, Action<bool> callback)
        {
            NakamaServer.Track(this);
            var userId = NakamaServer.Serve(() => NakamaServer.HandleConnect(session));
            if (userId != null)
            {
                ConnectedUserId = userId;
            }

            Enqueue(() =>
            {
                if (callback != null)
                {
                    callback(userId != null);
                }
            });
        }

        public void Send<T>(INCollatedMessage<T> message, Action<T> callback, Action<INError> errback)
        {
            NakamaServer.Track(this);
            T result;
            try
            {
                if (NakamaServer.Offline)
                {
                    throw new NakamaServerException(ErrorCode.Unknown, "The server cannot be reached (offline).");
                }

                if (ConnectedUserId == null)
                {
                    throw new NakamaServerException(ErrorCode.Unknown, "The socket is not connected.");
                }

                var request = message as IServerRequest<T>;
                if (request == null)
                {
                    throw new NakamaServerException(ErrorCode.BadInput, "Unknown message.");
                }

                result = NakamaServer.Serve(() => request.Execute(ConnectedUserId));
            }
            catch (NakamaServerException ex)
            {
                var error = new NError(ex.Code, ex.Message);
                Enqueue(() =>
                {
                    if (errback != null)
                    {
                        errback(error);
                    }
                });
                return;
            }

            Enqueue(() =>
            {
                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        /// <summary>
        /// Runs the callbacks queued before this call, in order. Callbacks queued while they run wait
        /// for the next call. If a callback throws, the rest stay queued and the exception goes on.
        /// </summary>
        public void ExecuteActions()
        {
            int count;
            lock (_lock)
            {
                count = _actions.Count;
            }

            for (var i = 0; i < count; i++)
            {
                Action action;
                lock (_lock)
                {
                    if (_actions.Count == 0)
                    {
                        return;
                    }

                    action = _actions.Dequeue();
                }

                action();
            }
        }

        /// <summary>Closes the socket; OnDisconnect follows with code 1000.</summary>
        public void Disconnect()
        {
            Drop(1000, "Client disconnected.");
        }

        /// <summary>Closes the socket if open and queues OnDisconnect with the code.</summary>
        internal void Drop(int code, string reason)
        {
            if (ConnectedUserId == null)
            {
                return;
            }

            ConnectedUserId = null;
            var evt = new NDisconnectEvent(code, reason);
            Enqueue(() =>
            {
                if (OnDisconnect != null)
                {
                    OnDisconnect(evt);
                }
            });
        }

        /// <summary>Closes the socket without an event and forgets every queued callback.</summary>
        internal void Forget()
        {
            ConnectedUserId = null;
            lock (_lock)
            {
                _actions.Clear();
            }
        }

        private void Authenticate(INAuthenticateMessage message, bool create, Action<INSession> callback,
            Action<INError> errback)
        {
            NakamaServer.Track(this);
            INSession session;
            try
            {
                session = NakamaServer.Serve(() => NakamaServer.HandleAuthenticate(message as NAuthenticateMessage, create));
            }
            catch (NakamaServerException ex)
            {
                var error = new NError(ex.Code, ex.Message);
                Enqueue(() =>
                {
                    if (errback != null)
                    {
                        errback(error);
                    }
                });
                return;
            }

            Enqueue(() =>
            {
                if (callback != null)
                {
                    callback(session);
                }
            });
        }

        private void Enqueue(Action action)
        {
            lock (_lock)
            {
                _actions.Enqueue(action);
            }
        }
    }
}
