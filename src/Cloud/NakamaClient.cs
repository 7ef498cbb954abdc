/*
 * Wraps a Nakama real-time client in a static facade that connects over WebSocket, signs the
 * player in with a Facebook token, a custom id or a generated device id, and offers profile,
 * leaderboard, friends, storage and RPC calls as RSG promises. Init builds the client and hooks
 * its error, disconnect and notification events, and some of these call AutoLogin to reconnect.
 * ExecuteActions must be called regularly: it runs the client's queued actions and advances the
 * timeout clocks. Most public requests first pass through HandleConnection, which logs in on
 * demand, then send one message and arm a clock that rejects the promise if it is still pending
 * after Timeout milliseconds. After any login, NakamaSessionHandler connects the socket, saves the
 * session token, fetches Self and pushes name, avatar, location and metadata only where they
 * differ from the server copy.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Extensions;
using I2.Loc;
using Nakama;
using RSG;
using UnityEngine;
using Utils;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Saves;

namespace Cloud
{
    public static class NakamaClient
    {
        /// <summary>
        /// Settings picked by Init() in debug builds: a plain, non-SSL connection on port 7350.
        /// </summary>
        private static readonly NakamaConnectionData BetaServerData = new NakamaConnectionData
        {
            ServerKey = "YOUR_SERVER_KEY",
            HttpKey = "YOUR_HTTP_KEY",
            Host = "beta.game-server.example",
            Port = 7350,
            Ssl = false,
            Trace = false
        };

        /// <summary>
        /// Settings picked by Init() in non-debug builds: an SSL connection on port 443.
        /// </summary>
        private static readonly NakamaConnectionData ReleaseServerData = new NakamaConnectionData
        {
            ServerKey = "YOUR_SERVER_KEY",
            HttpKey = "YOUR_HTTP_KEY",
            Host = "live.game-server.example",
            Port = 443,
            Ssl = true,
            Trace = false
        };

        /// <summary>
        /// Settings bag handed to Init(data); ServerKey, Host, Port, Ssl and Trace are passed to
        /// the client builder.
        /// </summary>
        public class NakamaConnectionData
        {
            public string ServerKey;
            public string HttpKey;
            public string Host;
            public uint Port;
            public bool Ssl;
            public bool Trace;
        }

        public const string NoInternetError = "NoInternet";
        public const string TimeoutError = "Timeout";

        /// <summary>
        /// Managed client wrapper. It is null until the first successful Init, and each later
        /// successful Init replaces it.
        /// </summary>
        private static NManagedClient _client;
        /// <summary>
        /// Current session. It is set at the start of NakamaSessionHandler and cleared by Init,
        /// Disconnect and the disconnect event.
        /// </summary>
        private static INSession _session;
        /// <summary>
        /// Set only after the socket connect reports success. It serves as the owner id for
        /// own-record leaderboard queries and storage fetches.
        /// </summary>
        private static string _userId;

        /// <summary>
        /// Clocks created by HandleTimeout. ExecuteActions advances them and drops those that have
        /// finished; a clock stays here until it expires, even if its promise already settled.
        /// </summary>
        private static List<Clock> _timers = new List<Clock>();
        /// <summary>
        /// Milliseconds, passed to the builder as the request and connect timeout, and divided by
        /// 1000 for the clocks: 5000 gives a 5 second clock.
        /// </summary>
        private static uint Timeout = 5000;

        /// <summary>
        /// Profile from the last successful FetchSelf, null before that. NakamaSessionHandler
        /// compares saved player data against it, and UnlinkFacebook reads the Facebook id from it.
        /// </summary>
        public static INSelf Self { get; private set; }
        public static event Action<INNotification> OnNotificationReceived;

        public static bool Connected
        {
            // All four conditions must hold. Because _userId is filled only after the socket
            // connect succeeds, a session that is still connecting does not count as connected.
            get { return _client != null && _client.Connected && _session != null && _userId != null; }
        }

        public static void Init(NakamaConnectionData data)
        {
            // Closes a live connection before _client is replaced by the new one.
            if (_client != null && Connected)
                _client.Disconnect();

            // Clears the login state so Connected reads false until the new client logs in again.
            _session = null;
            _userId = null;

            // Build errors are logged and swallowed, so _client keeps whatever value it had before
            // this call.
            try
            {
                // The single Timeout value is used both for request timeouts and for the initial
                // connect timeout.
                var client = new NClient.Builder(data.ServerKey, TransportType.WebSocket)
                    .Host(data.Host)
                    .Port(data.Port)
                    .SSL(data.Ssl)
                    .Trace(data.Trace)
                    .Timeout(Timeout)
                    .ConnectTimeout(Timeout)
                    .Build();

                _client = new NManagedClient(client);
                _client.OnError += error =>
                {
                    Debug.LogErrorFormat("Nakama unhandled error\n{0}:{1}", error.Code, error.Message);
                    // Only runtime exceptions from the server trigger a fresh login. Every other
                    // error is just logged, and the AutoLogin promise is not observed here.
                    if (error.Code == ErrorCode.RuntimeException)
                    {
                        AutoLogin();
                    }
                };

                _client.OnDisconnect += evt =>
                {
                    Debug.LogFormat("Nakama Disconnected from server.\nCode: {1}, Reason '{0}'", evt.Reason, evt.Code);
                    // Dropping the session makes Connected false, so the next request goes through
                    // AutoLogin in HandleConnection.
                    _session = null;
                    // 1000 is the WebSocket normal-closure code; any other close code is treated
                    // as a dropped connection and starts an automatic re-login.
                    if (evt.Code != 1000)
                    {
                        AutoLogin();
                    }
                };
                _client.OnNotification += n =>
                {
                    // The event is null when nobody has subscribed, hence the check before raising
                    // it.
                    if (OnNotificationReceived != null)
                        OnNotificationReceived(n);
                };
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("{0}\n{1}", e.Message, e.StackTrace);
            }
        }

        public static void Init()
        {
            // Debug.isDebugBuild decides between the beta and release settings.
            var isDebugBuild = Debug.isDebugBuild;

            Init(isDebugBuild ? BetaServerData : ReleaseServerData);
        }

        /// <summary>
        /// Call it every frame with the frame's delta time in seconds. Client callbacks queued by
        /// Login and Send run inside _client.ExecuteActions, and timeouts only progress while this
        /// keeps being called.
        /// </summary>
        public static void ExecuteActions(float deltaTime)
        {
            // Exceptions from the client's queued actions are logged here so that the timer update
            // below still runs.
            try
            {
                if (_client != null)
                {
                    _client.ExecuteActions();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("{0}\n{1}", e.Message, e.StackTrace);
            }

            // Finished clocks are collected first and removed afterwards, because removing from
            // _timers while the foreach enumerates it would throw.
            var toRemove = new List<Clock>();
            foreach (var clock in _timers)
            {
                // Update advances the clock by deltaTime; on reaching its end it raises
                // OnClockExpired, which may reject the watched promise.
                clock.Update(deltaTime);
                if (clock.IsDone)
                {
                    toRemove.Add(clock);
                }
            }

            foreach (var clock in toRemove)
            {
                _timers.Remove(clock);
            }
        }

        public static void Disconnect()
        {
            // Acts only when a session exists. _userId is left as is, but Connected is still false
            // because the session is gone.
            if (_session != null)
            {
                _client.Disconnect();
                _session = null;
            }
        }

        private static void LogError(string action, INError error)
        {
            Debug.LogErrorFormat("Nakama error when '{0}':\n'{1}' {2}", action, error.Code, error.Message);
        }

        /// <summary>
        /// Starts a Timeout-long clock for a non-generic promise. On expiry it rejects with
        /// TimeoutException only if the promise is still pending, since RSG throws when a settled
        /// promise is rejected again; Unpause starts the countdown.
        /// </summary>
        private static void HandleTimeout(Promise promise)
        {
            var clock = new Clock();
            clock.Reset(Timeout / 1000f);
            clock.OnClockExpired += () =>
            {
                if (promise.CurState == PromiseState.Pending)
                {
                    promise.Reject(new TimeoutException());
                }
            };
            clock.Unpause();
            _timers.Add(clock);
        }

        /// <summary>
        /// Generic twin of the method above, with the same clock length and the same pending check,
        /// for promises that carry a value.
        /// </summary>
        private static void HandleTimeout<T>(Promise<T> promise)
        {
            var clock = new Clock();
            clock.Reset(Timeout / 1000f);
            clock.OnClockExpired += () =>
            {
                if (promise.CurState == PromiseState.Pending)
                {
                    promise.Reject(new TimeoutException());
                }
            };
            clock.Unpause();
            _timers.Add(clock);
        }

        /// <summary>
        /// Resolves at once when Connected. Otherwise it runs AutoLogin and forwards that login's
        /// success or failure, so every request that uses it can trigger a login.
        /// </summary>
        private static IPromise HandleConnection()
        {
            return new Promise((resolve, reject) =>
            {
                if (!Connected)
                {
                    AutoLogin().Then(resolve).Catch(reject);
                }
                else
                {
                    resolve();
                }
            });
        }

        /// <summary>
        /// Connects the socket with a freshly obtained or restored session and then syncs the local
        /// profile to the server. The returned promise settles only after the whole chain below
        /// finishes, fails, or the timeout fires.
        /// </summary>
        private static IPromise NakamaSessionHandler(INSession session)
        {
            var result = new Promise();
            try
            {
                // The session is stored before the connect result arrives. Connected stays false
                // until _userId is set inside the callback.
                _session = session;
                _client.Connect(session, done =>
                {
                    // A failed socket connect rejects with a plain exception; _userId stays unset,
                    // so Connected remains false.
                    if (!done)
                    {
                        result.Reject(new Exception());
                        return;
                    }

                    _userId = session.Id;

                    // Persisting the token lets DeviceLogin restore this session later without
                    // authenticating again, until the token expires.
                    ObscuredPrefs.SetString(PrefNames.NakamaSessionKey, session.Token);
                    // "INT" is the fallback country when the lookup fails. It is also the default
                    // that SetLeaderboardValue reads back from MyLastCountry.
                    var myCountryCode = "INT";

                    // Country lookup errors are only logged. FetchSelf runs after the lookup
                    // settles either way. The name, avatar, location and metadata steps each
                    // return a promise, so they run one after another, and any rejection jumps to
                    // the final Catch and rejects result.
                    Utils.PersistentSingleton<CountryDetector>.Instance.GetCountryCode(false)
                        .Then(code =>
                        {
                            myCountryCode = code;
                            ObscuredPrefs.SetString(PrefNames.MyLastCountry, myCountryCode);
                        })
                        .Catch(exception =>
                            Debug.LogWarningFormat("{0}, current lang: {1}", exception.Message,
                                LocalizationManager.CurrentLanguageCode))
                        .Finally(FetchSelf)
                        .Then(() =>
                        {
                            // The saved display name is pushed only when it differs from the
                            // server's Fullname. For example, a save holding "Ann" against a
                            // server name "" sends UpdateDisplayName("Ann"); equal values skip the
                            // request.
                            var displayName = Utils.PersistentSingleton<SaveSystem>.Instance.GetLastSave().PlayerDisplayName;
                            if (!string.Equals(displayName, Self.Fullname))
                            {
                                return UpdateDisplayName(displayName);
                            }

                            return Promise.Resolved();
                        })
                        .Then(() =>
                        {
                            // Same rule for the avatar: the saved SelectedAvatar is compared with
                            // Self.AvatarUrl and sent only if different.
                            var selectedAvatar = Utils.PersistentSingleton<SaveSystem>.Instance.GetLastSave().SelectedAvatar;
                            if (!string.Equals(selectedAvatar, Self.AvatarUrl))
                            {
                                return UpdateAvatar(selectedAvatar);
                            }

                            return Promise.Resolved();
                        })
                        .Then(() =>
                        {
                            // If the country lookup failed, myCountryCode is still "INT", so the
                            // server location is set to "INT" unless it already holds that value.
                            if (!string.Equals(myCountryCode, Self.Location))
                            {
                                return UpdateLocation(myCountryCode);
                            }
                            return Promise.Resolved();
                        })
                        .Then(() =>
                        {
                            // Metadata is rewritten when any of four fields differ: app version,
                            // stored Facebook id, device model or OS name. After an app update,
                            // for instance, Version no longer matches Application.version and a
                            // fresh CloudUserMetadata built from the stored Facebook id is sent.
                            var me = CloudUserMetadata.FromJson(Self.Metadata);
                            var fbId = ObscuredPrefs.GetString(PrefNames.FacebookId, string.Empty);
                            var metadataChanged = !string.Equals(me.Version, Application.version) ||
                                      !string.Equals(me.FacebookId, fbId) ||
                                      !string.Equals(me.DeviceModel, SystemInfo.deviceModel) ||
                                      !string.Equals(me.OsName, SystemInfo.operatingSystem);
                            if (metadataChanged)
                            {
                                var json = new CloudUserMetadata(fbId).ToJson();
                                return UpdateMetadata(json);
                            }

                            return Promise.Resolved();
                        })
                        .Then(() => { result.Resolve(); })
                        .Catch(e => { result.Reject(e); });
                });
                // The clock covers the whole connect-and-sync chain, so a chain slower than
                // Timeout rejects result with TimeoutException.
                HandleTimeout(result);
            }
            catch (Exception e)
            {
                // Exceptions thrown synchronously are logged, and the same result promise is still
                // returned to the caller.
                Debug.LogErrorFormat("[NakamaSessionHandler] {0}\n{1}", e.Message, e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Logs in with a caller-supplied id and resolves at once if already connected. When the
        /// server answers UserNotFound, the same message is used to register; any other login
        /// error, or a register error, rejects with NakamaException. On success
        /// NakamaSessionHandler decides the outcome.
        /// </summary>
        public static IPromise CustomLogin(string id)
        {
            if (Connected)
            {
                return Promise.Resolved();
            }

            var promise = new Promise();
            var message = NAuthenticateMessage.Custom(id);
            _client.Login(message, session =>
            {
                NakamaSessionHandler(session)
                    .Then(promise.Resolve)
                    .Catch(promise.Reject);
            }, loginError =>
            {
                if (loginError.Code == ErrorCode.UserNotFound)
                {
                    _client.Register(message, session =>
                    {
                        NakamaSessionHandler(session)
                            .Then(promise.Resolve)
                            .Catch(promise.Reject);
                    }, registerError =>
                    {
                        LogError("custom register", registerError);
                        promise.Reject(new NakamaException(registerError));
                    });
                }
                else
                {
                    LogError("custom login", loginError);
                    promise.Reject(new NakamaException(loginError));
                }
            });
            HandleTimeout(promise);
            return promise;
        }

        /// <summary>
        /// Tries, in order, a stored unexpired session token and then device authentication with a
        /// persisted device id, registering it if the server does not know it yet.
        /// </summary>
        public static IPromise DeviceLogin()
        {
            if (Connected)
            {
                return Promise.Resolved();
            }

            var promise = new Promise();
            try
            {
                var currentKey = ObscuredPrefs.GetString(PrefNames.NakamaSessionKey);
                if (!string.IsNullOrEmpty(currentKey))
                {
                    var session = NSession.Restore(currentKey);
                    // An expired stored token is ignored, and the code falls through to device
                    // authentication.
                    if (!session.HasExpired(DateTime.UtcNow))
                    {
                        // The handler's promise is returned directly; it arms its own timeout, so
                        // the outer promise is not used on this path.
                        return NakamaSessionHandler(session);
                    }
                }

                // The device id is generated once and then reused from ObscuredPrefs, so the same
                // install keeps logging into the same account.
                var deviceId = ObscuredPrefs.GetString(PrefNames.NakamaUsedId, string.Empty);
                if (string.IsNullOrEmpty(deviceId))
                {
                    // The id is the whole seconds since TimeHelper.UnixStartTime, a dash, then a
                    // new GUID. At 1700000000 seconds that gives "1700000000-" followed by the
                    // GUID text.
                    var timeSinceEpoch = Convert.ToInt32((DateTime.UtcNow - TimeHelper.UnixStartTime).TotalSeconds);
                    var guid = Guid.NewGuid().ToString();
                    deviceId = string.Format("{0}-{1}", timeSinceEpoch, guid);
                    ObscuredPrefs.SetString(PrefNames.NakamaUsedId, deviceId);
                }

                var message = NAuthenticateMessage.Device(deviceId);
                _client.Login(message, session =>
                {
                    NakamaSessionHandler(session)
                        .Then(promise.Resolve)
                        .Catch(promise.Reject);
                }, loginError =>
                {
                    if (loginError.Code == ErrorCode.UserNotFound)
                    {
                        _client.Register(message, session =>
                        {
                            NakamaSessionHandler(session)
                                .Then(promise.Resolve)
                                .Catch(promise.Reject);
                        }, registerError =>
                        {
                            LogError("device register", registerError);
                            promise.Reject(new NakamaException(registerError));
                        });
                    }
                    else
                    {
                        LogError("device login", loginError);
                        promise.Reject(new NakamaException(loginError));
                    }
                });
                HandleTimeout(promise);
            }
            catch (Exception e)
            {
                // Exceptions are logged and the promise is still returned; it is already armed
                // with a timeout if the code got past the Login call.
                Debug.LogErrorFormat("{0}\n{1}", e.Message, e.StackTrace);
            }
            return promise;
        }

        /// <summary>
        /// Needs the Facebook SDK to be initialized and logged in; otherwise it rejects at once
        /// without contacting the server. Login and register use the SDK's current access token.
        /// </summary>
        public static IPromise FacebookLogin()
        {
            if (Connected)
            {
                return Promise.Resolved();
            }

            if (!FB.IsInitialized)
            {
                return Promise.Rejected(new Exception("Fb is not inited"));
            }

            if (!FB.IsLoggedIn)
            {
                return Promise.Rejected(new Exception("Fb is not logged in"));
            }

            var promise = new Promise();
            var loginWithFbMessage = NAuthenticateMessage.Facebook(AccessToken.CurrentAccessToken.TokenString);
            _client.Login(loginWithFbMessage, session =>
            {
                NakamaSessionHandler(session)
                    .Then(promise.Resolve)
                    .Catch(promise.Reject);
            }, loginError =>
            {
                if (loginError.Code == ErrorCode.UserNotFound)
                {
                    _client.Register(loginWithFbMessage, session =>
                    {
                        NakamaSessionHandler(session)
                            .Then(promise.Resolve)
                            .Catch(promise.Reject);
                    }, registerError =>
                    {
                        LogError("fb register", registerError);
                        promise.Reject(new NakamaException(registerError));
                    });
                }
                else
                {
                    LogError("fb login", loginError);
                    promise.Reject(new NakamaException(loginError));
                }
            });
            HandleTimeout(promise);
            return promise;
        }

        /// <summary>
        /// Picks Facebook login when the Facebook SDK reports a logged-in user, and device login
        /// otherwise.
        /// </summary>
        public static IPromise AutoLogin()
        {
            return FB.IsLoggedIn ? FacebookLogin() : DeviceLogin();
        }

        /// <summary>
        /// After making sure a connection exists, fetches the player's own account and replaces
        /// Self with the result.
        /// </summary>
        public static IPromise FetchSelf()
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                var message = NSelfFetchMessage.Default();
                _client.Send(message, self =>
                {
                    Self = self;
                    promise.Resolve();
                }, error =>
                {
                    LogError("Fetch self", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        public static IPromise UpdateDisplayName(string playerDisplayName)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                // The flag is cleared before sending and set back to true only on success. A
                // persisted false therefore marks a name change the server has not confirmed.
                ObscuredPrefs.SetBool(PrefNames.CloudNameUpdated, false);
                var message = new NSelfUpdateMessage.Builder()
                    .Fullname(playerDisplayName)
                    .Build();
                _client.Send(message, (done) =>
                {
                    ObscuredPrefs.SetBool(PrefNames.CloudNameUpdated, true);
                    promise.Resolve();
                }, error =>
                {
                    LogError("UpdateDisplayName", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        public static IPromise UpdateAvatar(string selectedAvatar)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                // Same pattern as the display name: the CloudAvatarUpdated flag stays false until
                // the server confirms the avatar change.
                ObscuredPrefs.SetBool(PrefNames.CloudAvatarUpdated, false);
                var message = new NSelfUpdateMessage.Builder()
                    .AvatarUrl(selectedAvatar)
                    .Build();
                _client.Send(message, (done) =>
                {
                    ObscuredPrefs.SetBool(PrefNames.CloudAvatarUpdated, true);
                    promise.Resolve();
                }, error =>
                {
                    LogError("UpdateAvatar", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Sends a metadata-only profile update. A null or empty json is replaced by "{}". Errors
        /// reject the promise without being logged.
        /// </summary>
        public static IPromise UpdateMetadata(string json)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                var message = new NSelfUpdateMessage.Builder()
                    .Metadata(string.IsNullOrEmpty(json) ? "{}" : json)
                    .Build();
                _client.Send(message, (done) => { promise.Resolve(); }, error =>
                {
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Sends a profile update that sets only the location field.
        /// </summary>
        public static IPromise UpdateLocation(string location)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                var message = new NSelfUpdateMessage.Builder()
                    .Location(location)
                    .Build();
                _client.Send(message, (done) => { promise.Resolve(); }, error =>
                {
                    LogError("UpdateLocation", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Uses the country saved by NakamaSessionHandler, or "INT" when none has been saved yet.
        /// </summary>
        public static IPromise SetLeaderboardValue(string leaderboardId, long value, string displayName, string avatar)
        {
            var location = ObscuredPrefs.GetString(PrefNames.MyLastCountry, "INT");
            return SetLeaderboardValue(leaderboardId, value, displayName, avatar, location);
        }
        
        /// <summary>
        /// Writes a best-value record together with JSON metadata built from the display name and
        /// avatar, so leaderboard readers can show them without fetching profiles.
        /// </summary>
        public static IPromise SetLeaderboardValue(string leaderboardId, long value, string displayName, string avatar, string location)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                var message = new NLeaderboardRecordWriteMessage.Builder(leaderboardId)
                    .Best(value)
                    .Location(location)
                    .Metadata(new CloudLeaderboardMetadata(displayName, avatar).ToJson())
                    .Build();
                _client.Send(message, result => { promise.Resolve(); }, error =>
                {
                    LogError("UpdateLeaderboard", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Returns up to two pages of records, each mapped to LeaderboardData with the isPrestige
        /// flag. With an owner list, only those owners' records are requested.
        /// </summary>
        public static IPromise<List<LeaderboardData>> LoadLeaderboard(string leaderboardId, int limit,
            List<string> owners, bool isPrestige)
        {
            // Caps the page size at 100: a limit of 250 becomes 100, while 30 stays 30.
            var recordsCount = Mathf.Min(limit, 100);
            return HandleConnection().Then(() =>
            {
                var promise = new Promise<List<LeaderboardData>>();
                var leaderboard = new List<LeaderboardData>();
                var messageBuilder = new NLeaderboardRecordsListMessage.Builder(leaderboardId);
                // The owner filter is applied only when the list is non-null and non-empty;
                // otherwise the whole board is listed.
                var getRecords = (owners != null && owners.Count > 0)
                    ? messageBuilder
                        .Limit(recordsCount)
                        .FilterByOwnerIds(owners)
                        .Build()
                    : messageBuilder
                        .Limit(recordsCount)
                        .Build();
                _client.Send(getRecords, records =>
                {
                    foreach (var result in records.Results)
                    {
                        leaderboard.Add(new LeaderboardData(result, isPrestige));
                    }

                    // A second page is requested only when a cursor came back and the first page
                    // held exactly 100 records. With a limit of 30, the first page can never reach
                    // 100, so at most 30 entries are returned.
                    if (records.Cursor != null && records.Results.Count == 100)
                    {
                        // The builder still holds the limit and owner filter, so the second
                        // request repeats the same query from the cursor.
                        var cursorRequest = messageBuilder
                            .Cursor(records.Cursor)
                            .Build();
                        _client.Send(cursorRequest, cursorRecords =>
                        {
                            foreach (var result in cursorRecords.Results)
                            {
                                leaderboard.Add(new LeaderboardData(result, isPrestige));
                            }

                            promise.Resolve(leaderboard);
                        }, cursorError =>
                        {
                            // A failed second page is logged, and the entries from the first page
                            // are still returned.
                            LogError("Load second leaderboard page", cursorError);
                            promise.Resolve(leaderboard);
                        });
                    }
                    else
                    {
                        promise.Resolve(leaderboard);
                    }
                }, error =>
                {
                    LogError("Load first leaderboard page", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Loads the friends list, then the leaderboard filtered to those friends' ids, and merges
        /// each record's score and name into the matching FbUser. The friends list, not the
        /// records, is the result.
        /// </summary>
        public static IPromise<List<FbUser>> LoadFriendsLeaderboard(string leaderboardId, bool isPrestige)
        {
            List<FbUser> friendsData = null;
            return LoadFriends().Then(friends =>
                {
                    friendsData = friends;
                    // With no friends, the leaderboard request is skipped and the empty friends
                    // list is returned.
                    if (friends.Count == 0)
                    {
                        return Promise<List<LeaderboardData>>.Resolved(new List<LeaderboardData>());
                    }

                    var nakamaIds = new List<string>();
                    foreach (var friend in friends)
                    {
                        nakamaIds.Add(friend.NakamaId);
                    }

                    // The limit is kept between 10 and 100: 3 friends give 10, 150 friends give
                    // 100.
                    return LoadLeaderboard(leaderboardId, Mathf.Clamp(friends.Count, 10, 100), nakamaIds, isPrestige);
                })
                .Then(leaderboard =>
                {
                    for (int i = 0; i < leaderboard.Count; i++)
                    {
                        var record = leaderboard[i];
                        // Records are matched to friends by Nakama id. Friends without a record
                        // keep their existing Prestige value.
                        var friendIndex = friendsData.FindIndex(user => user.NakamaId.Equals(record.UserId));
                        if (friendIndex != -1)
                        {
                            // The record's display name is used only when the friend has no name
                            // from the friends list.
                            if (string.IsNullOrEmpty(friendsData[friendIndex].Name))
                            {
                                friendsData[friendIndex].Name = record.DisplayName;
                            }

                            friendsData[friendIndex].Prestige = record.Score;
                        }
                    }

                    return friendsData;
                });
        }

        /// <summary>
        /// Lists the board filtered to the current user's id and resolves with that user's record,
        /// or with null when there is none.
        /// </summary>
        public static IPromise<LeaderboardData> LoadMeInLeaderboard(string leaderboardId, bool isPrestige)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise<LeaderboardData>();
                var builder = new NLeaderboardRecordsListMessage.Builder(leaderboardId);
                var getRecords = builder.FilterByOwnerIds(new List<string>() {_userId}).Build();
                _client.Send(getRecords, records =>
                {
                    var list = new List<LeaderboardData>();
                    foreach (var result in records.Results)
                    {
                        list.Add(new LeaderboardData(result, isPrestige));
                    }

                    var me = list.Find(record => _userId.Equals(record.UserId));
                    if (me != null)
                    {
                        me.Place = -1;
                    }

                    promise.Resolve(me);
                }, error =>
                {
                    LogError("LoadMeInLeaderboard", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Keeps only entries in the Friend state and skips every other state. The Facebook id
        /// comes from each friend's metadata JSON, the same structure that NakamaSessionHandler
        /// writes for the local user.
        /// </summary>
        public static IPromise<List<FbUser>> LoadFriends()
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise<List<FbUser>>();
                var friendsRequest = NFriendsListMessage.Default();
                _client.Send(friendsRequest, friendsResponse =>
                {
                    var result = new List<FbUser>();
                    foreach (var friendResponse in friendsResponse.Results)
                    {
                        if (friendResponse.State == FriendState.Friend)
                        {
                            var metadata = CloudUserMetadata.FromJson(friendResponse.Metadata);
                            FbUser fbUser = new FbUser
                            {
                                NakamaId = friendResponse.Id,
                                FacebookId = metadata.FacebookId,
                                Name = friendResponse.Fullname
                            };
                            result.Add(fbUser);
                        }
                    }

                    promise.Resolve(result);
                }, friendsRequestError =>
                {
                    LogError("LoadFriends", friendsRequestError);
                    promise.Reject(new NakamaException(friendsRequestError));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Links the current Facebook access token to the signed-in account. A false result rejects
        /// with a generic exception.
        /// </summary>
        public static IPromise LinkFacebook()
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                var message = NSelfLinkMessage.Facebook(AccessToken.CurrentAccessToken.TokenString);
                _client.Send(message, done =>
                {
                    if (done)
                        promise.Resolve();
                    else
                        promise.Reject(new Exception("Facebook Link Unknown Error"));
                }, linkError =>
                {
                    LogError("LinkFacebook", linkError);
                    promise.Reject(new NakamaException(linkError));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Links the given device id to the signed-in account, with the same result handling as
        /// LinkFacebook.
        /// </summary>
        public static IPromise LinkDevice(string deviceId)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                var message = NSelfLinkMessage.Device(deviceId);
                _client.Send(message, done =>
                {
                    if (done)
                        promise.Resolve();
                    else
                        promise.Reject(new Exception("LinkDevice Unknown Error"));
                }, linkError =>
                {
                    LogError("LinkDevice", linkError);
                    promise.Reject(new NakamaException(linkError));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// The Facebook id to unlink is read from Self. When Self is null, the method resolves
        /// immediately without contacting the server.
        /// </summary>
        public static IPromise UnlinkFacebook()
        {
            var handler = new Promise();

            if (Self == null)
            {
                handler.Resolve();
                return handler;
            }

            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                var message = NSelfUnlinkMessage.Facebook(Self.FacebookId);
                _client.Send(message, done =>
                {
                    if (done)
                        promise.Resolve();
                    else
                        promise.Reject(new Exception("UnlinkFb Unknown Error"));
                }, unlinkError =>
                {
                    LogError("UnlinkFb", unlinkError);
                    promise.Reject(new NakamaException(unlinkError));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Writes one storage record and resolves once the server acknowledges; the returned list
        /// is ignored.
        /// </summary>
        public static IPromise WriteBucketValue(string bucket, string collection, string record, string value)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise();
                var message = new NStorageWriteMessage.Builder()
                    .Write(bucket, collection, record, value)
                    .Build();
                _client.Send(message, list => { promise.Resolve(); }, error =>
                {
                    LogError("WriteBucketValue", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Fetches one record owned by the current user. It resolves to an empty string when no
        /// result matches the record name; if several match, the last one wins.
        /// </summary>
        public static IPromise<string> ReadBucketValue(string bucket, string collection, string record)
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise<string>();
                var message = new NStorageFetchMessage.Builder()
                    .Fetch(bucket, collection, record, _userId)
                    .Build();
                _client.Send(message, storageData =>
                {
                    var value = string.Empty;
                    foreach (var data in storageData.Results)
                    {
                        if (string.Equals(data.Record, record))
                        {
                            value = data.Value;
                        }
                    }

                    promise.Resolve(value);
                }, error =>
                {
                    LogError("WriteBucketValue", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        /// <summary>
        /// Calls a server RPC with a raw string payload, "{}" by default, and resolves with the
        /// response payload string.
        /// </summary>
        public static IPromise<string> CallRpc(string rpcId, string payload = "{}")
        {
            return HandleConnection().Then(() =>
            {
                var promise = new Promise<string>();
                var message = new NRuntimeRpcMessage.Builder(rpcId)
                    .Payload(payload)
                    .Build();
                _client.Send(message, result => { promise.Resolve(result.Payload); }, error =>
                {
                    LogError($"Rpc [{rpcId}]", error);
                    promise.Reject(new NakamaException(error));
                });
                HandleTimeout(promise);
                return promise;
            });
        }

        public static IPromise<T> CallRpc<T>(string rpcId, string payload = "{}")
        {
            // JsonUtility parses the payload into T. A parse exception thrown inside Then rejects
            // the returned promise.
            return CallRpc(rpcId, payload).Then(json => JsonUtility.FromJson<T>(json));
        }

        /// <summary>
        /// JsonUtility cannot parse a top-level JSON array, so an array payload is wrapped as an
        /// object first. For example, "[1,2]" becomes {"Result": [1,2]} and yields a two-element
        /// T[]. The first character must be '[' exactly; otherwise the promise rejects.
        /// </summary>
        public static IPromise<T[]> CallRpcArray<T>(string rpcId, string payload = "{}")
        {
            return CallRpc(rpcId, payload).Then(json =>
            {
                if (json[0].Equals('['))
                {
                    var wrappedJson = WrapToClass(json, "Result");
                    var array = JsonUtility.FromJson<RpcArrayResult<T>>(wrappedJson);
                    return array.Result;
                }

                throw new Exception("Rpc result is not array");
            });
        }

        /// <summary>
        /// Marked Serializable so JsonUtility can fill it, and the field name must match the
        /// "Result" key that CallRpcArray passes to WrapToClass.
        /// </summary>
        [Serializable]
        private class RpcArrayResult<T>
        {
            public T[] Result;
        }

        private static string WrapToClass(string source, string topClass)
        {
            // The doubled braces are literal braces in string.Format, so topClass "Result" with
            // source "[1]" produces {"Result": [1]}.
            return string.Format("{{\"{0}\": {1}}}", topClass, source);
        }
    }
}
