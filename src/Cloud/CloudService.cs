/*
 * Connects the game to Facebook and a Nakama server, and keeps leaderboards, cloud saves and the
 * Facebook link in step with what happens in the game. Unity callbacks drive the flow. Start
 * chains Facebook init into Nakama login and a first cloud-save check. Update advances the Nakama
 * client and every clock. Focus and pause handlers reconnect or push the prestige score. Listeners
 * added in OnEnable turn avatar, name, game-over, Facebook-login and gems-cheat events into server
 * calls. Most operations return RSG promises that callers can chain on. The static fields
 * (Facebook id, settings, avatar-download clocks) are shared between the static helpers and the
 * single live instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using Facebook.Unity;
using Gamelogic.Extensions;
using Nakama;
using Enums;
using Locations;
using RSG;
using Saves;
using UI;
using UI.SaveSettings;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace Cloud
{
    /// <summary>
    /// Lives as a persistent singleton, so one instance owns the lifecycle hooks that keep the
    /// online state current while the static helpers can be called from anywhere.
    /// </summary>
    public class CloudService : PersistentSingleton<CloudService>
    {
        #region Facebook

        /// <summary>
        /// Cached Facebook user id. OnEnable restores it from ObscuredPrefs, and FacebookLogin
        /// overwrites it with the id from the Graph /me reply. It stays empty until one of those
        /// runs.
        /// </summary>
        static string _fbId = string.Empty;

        /// <summary>
        /// Hides a stale id: while the SDK reports no login this returns empty, even if _fbId still
        /// holds the value restored from prefs.
        /// </summary>
        public static string FacebookId { get { return FB.IsLoggedIn ? _fbId : string.Empty; } }

        /// <summary>
        /// Timeout clocks for avatar downloads. LoadFbAvatar adds them, and Update ticks them and
        /// removes each one once it is done or paused.
        /// </summary>
        static List<Clock> _timers = new List<Clock>();

        public override void Awake()
        {
            // The base singleton setup runs before the settings are loaded.
            base.Awake();

            // Stored in a static field because the static LoadFriendsLeaderboard reads its default
            // Facebook avatar from here.
            _settings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
        }

        #endregion

        /// <summary>
        /// Maps each location name to its tower leaderboard id. Any name missing here makes the
        /// tower load and send methods reject with ArgumentException without contacting the server.
        /// </summary>
        readonly static Dictionary<string, string> TowerLeaderboardsIds = new Dictionary<string, string>
        {
            { "Megapolis", "e231f8d0-b9c9-4eea-a100-b03feec3ab00" },
            { "Island", "3866aaee-d8bc-4fa5-a601-585bfe947e5d" },
            { "Egypt", "f1d2d7a9-487e-4c6c-a765-edc20ce7e931" },
            { "Italy", "dcdd0242-7af2-4a14-b592-15b0cfc70c58" },
            { "Future", "a45103a4-8851-41e6-ab06-79626cb44b09" },
        };

        static OtherSettings _settings;

        /// <summary>
        /// Set only inside Start's promise chain, once Facebook init has resolved and Nakama login
        /// has been started. If Facebook init rejects, it stays false and the focus and pause
        /// handlers do nothing online.
        /// </summary>
        bool _started;

        /// <summary>
        /// Cached so that OnDisable removes the listeners from the same EventManager instance that
        /// OnEnable registered them on.
        /// </summary>
        EventManager _eventManager;
        /// <summary>
        /// Repeating clock that checks the prestige score every PrestigeSendingSec (60) seconds
        /// while Update ticks it.
        /// </summary>
        Clock _prestigeSendingTimer;
        const float PrestigeSendingSec = 60;

        /// <summary>
        /// Storage coordinates for cloud saves. LoadOnlineSave reads the Facebook record. The
        /// record names are public so callers of SendSaveToCloud can choose which one to write.
        /// </summary>
        public const string NakamaSaveBucket = "stack_town";
        public const string NakamaSaveCollection = "saves";
        public const string NakamaSaveFbRecord = "user_save";
        public const string NakamaSaveWithoutFbRecord = "non_fb_save";

        /// <summary>
        /// Prestige leaderboard id, used for the global top, the player's own rank, the friends
        /// list and the generated test entries.
        /// </summary>
        const string TopPrestigeLeaderboardId = "ec64e429-c6f1-4675-96b2-ca55857c2c95";

        /// <summary>
        /// Exception message that marks a user-cancelled Facebook login. FbLogin rejects with it
        /// and FacebookLogin compares against it, so both sides depend on this one string.
        /// </summary>
        public const string FbUserCancelled = "Cancelled";

        void Start()
        {
            // Nakama init, auto-login and the first cloud-save check run only after the Facebook
            // SDK promise resolves. A rejected init skips all three.
            InitFacebook().Then(() =>
                                {
                                    NakamaClient.Init();
                                    // CheckOnlineSaves rejects at once with NeedFbLogin when there
                                    // is no Facebook session, so a device-only player gets no sync
                                    // prompt.
                                    NakamaClient.AutoLogin().Then(CheckOnlineSaves);
                                    _started = true;
                                });
            _prestigeSendingTimer = new Clock();
            // The expiry handler re-arms and unpauses the same clock, so the check repeats every
            // 60 seconds.
            _prestigeSendingTimer.OnClockExpired += () =>
                                                    {
                                                        CheckPrestigeSending();
                                                        _prestigeSendingTimer.Reset(PrestigeSendingSec);
                                                        _prestigeSendingTimer.Unpause();
                                                    };
            // The first arming. Without this the expiry handler would never run.
            _prestigeSendingTimer.Reset(PrestigeSendingSec);
            _prestigeSendingTimer.Unpause();
        }

        void Update()
        {
            NakamaClient.ExecuteActions(Time.deltaTime);
            
            if (_prestigeSendingTimer != null)
            {
                // Start creates the timer, so the null check only matters for frames that run
                // before Start.
                _prestigeSendingTimer.Update(Time.deltaTime);
            }
            
            // Finished clocks are collected first and removed after the loop, because removing
            // items from _timers while enumerating it would throw. A paused clock also counts as
            // finished: LoadFbAvatar pauses its clock when the Graph reply arrives, so the timeout
            // is discarded without firing.
            List<Clock> toRemove = new List<Clock>();
            foreach (var timer in _timers)
            {
                timer.Update(Time.deltaTime);
                if (timer.IsDone || timer.IsPaused)
                {
                    toRemove.Add(timer);
                }
            }
            foreach (var clock in toRemove)
            {
                _timers.Remove(clock);
            }
        }

        /// <summary>
        /// On regaining focus after Start has finished, this reconnects only if the client is
        /// disconnected. It then re-checks cloud saves only when Facebook is logged in and the
        /// active scene is the one named "Location". On losing focus, the prestige score is pushed
        /// at once.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus && _started)
            {
                // A promise resolved immediately with the current connection flag, which lets the
                // connect and save-check steps run as one chain.
                new Promise<bool>((resolve, reject) =>
                                  {
                                      resolve.Invoke(NakamaClient.Connected);
                                  })
                    .Then(connected =>
                          {
                              if (!connected)
                              {
                                  return NakamaClient.AutoLogin();
                              }
                              return Promise.Resolved();
                          })
                    .Then(() =>
                          {
                              if (FB.IsLoggedIn)
                              {
                                  // Outside the "Location" scene the chain resolves without
                                  // looking at cloud saves.
                                  if (string.Equals("Location", SceneManager.GetActiveScene().name))
                                  {
                                      return CheckOnlineSaves();
                                  }
                              }
                              return Promise.Resolved();
                          });
            }
            if (!hasFocus)
            {
                CheckPrestigeSending();
            }
        }

        /// <summary>
        /// On resume, Facebook is initialized or reactivated and a Nakama auto-login is started if
        /// the connection dropped. Nothing waits for either. On pause, prestige is sent, like on
        /// losing focus.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus && _started)
            {
                InitFacebook()
                    .Then(() =>
                          {
                              if (!NakamaClient.Connected)
                              {
                                  NakamaClient.AutoLogin();
                              }
                          });
            }
            if (pauseStatus && _started)
            {
                CheckPrestigeSending();
            }
        }

        void OnApplicationQuit()
        {
            // Closes the Nakama connection when the application quits.
            NakamaClient.Disconnect();
        }

        void OnEnable()
        {
            // Restores the Facebook id before anything reads FacebookId. OnDisable does not clear
            // it.
            _fbId = ObscuredPrefs.GetString(PrefNames.FacebookId, string.Empty);

            _eventManager = PersistentSingleton<EventManager>.Instance;
            // Each listener added here has a matching removal in OnDisable with the same method,
            // so the two lists must change together.
            _eventManager.AddListener<AvatarSelectEvent>(OnAvatarSelected);
            _eventManager.AddListener<DisplayNameChanged>(OnDisplayNameChanged);
            _eventManager.AddListener<GameOverEvent>(OnGameOver);
            _eventManager.AddListener<FacebookLoginSuccess>(OnFacebookLogin);
            _eventManager.AddListener<GemsCheatedEvent>(OnGemsCheated);
            // The Nakama notification handler is paired with its removal in OnDisable in the same
            // way.
            NakamaClient.OnNotificationReceived += OnNotificationReceived;
        }

        void OnDisable()
        {
            _eventManager.RemoveListener<AvatarSelectEvent>(OnAvatarSelected);
            _eventManager.RemoveListener<DisplayNameChanged>(OnDisplayNameChanged);
            _eventManager.RemoveListener<GameOverEvent>(OnGameOver);
            _eventManager.RemoveListener<FacebookLoginSuccess>(OnFacebookLogin);
            _eventManager.RemoveListener<GemsCheatedEvent>(OnGemsCheated);
            NakamaClient.OnNotificationReceived -= OnNotificationReceived;
        }

        void OnNotificationReceived(INNotification notification)
        {
            // A notification with code 101 disconnects the client instead of being forwarded.
            if (notification.Code == 101L)
            {
                NakamaClient.Disconnect();
            }
            else
            {
                // Every other notification is republished on the EventManager as a
                // NakamaNotificationEvent.
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new NakamaNotificationEvent(notification));
            }
        }

        void OnAvatarSelected(AvatarSelectEvent e)
        {
            // Updates the avatar on the Nakama profile, then resends all leaderboard entries so
            // they carry the new avatar.
            NakamaClient.UpdateAvatar(e.AvatarData.SystemName);
            UpdateLeaderboardsMetadata();
        }

        void OnDisplayNameChanged(DisplayNameChanged e)
        {
            // Updates the display name the same way, including the leaderboard resend.
            NakamaClient.UpdateDisplayName(e.NewName);
            UpdateLeaderboardsMetadata();
        }

        /// <summary>
        /// Keeps two per-location counters keyed by the current UTC time: the best tower reached
        /// and the best tower sent. Example: a tower with 8 elements scores 7. With 5 reached and 5
        /// sent, reached becomes 7 and 7 is sent; once the server accepts it, sent becomes 7. If
        /// the send fails, reached stays 7 and sent stays 5, so the next game over retries 7 even
        /// if that tower is lower.
        /// </summary>
        void OnGameOver(GameOverEvent e)
        {
            var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
            // One timestamp feeds both keys, so they always refer to the same period.
            var utc = DateTime.UtcNow;

            var maxSendedKey = PrefNames.MaxSendedTowerTop(location, utc);
            var reachedKey = PrefNames.MaxReachedTowerTop(location, utc);

            // The score is one less than the tower's element count, so a tower of one element
            // scores 0 and is never recorded.
            var towerScore = e.Tower.Count - 1;
            var maxSendedScore = ObscuredPrefs.GetInt(maxSendedKey, 0);
            var maxReachedScore = ObscuredPrefs.GetInt(reachedKey, 0);

            if (towerScore > 0 && towerScore > maxReachedScore)
            {
                maxReachedScore = towerScore;
                ObscuredPrefs.SetInt(reachedKey, towerScore);
            }

            // Compares the reached best rather than this game's score, which is what makes a
            // failed earlier send get retried.
            if (maxReachedScore > maxSendedScore)
            {
                var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
                // Name and avatar come from the last local save. The sent counter moves only after
                // the server accepts the value.
                SendTowerBestResult(maxReachedScore, location,
                                    save.PlayerDisplayName, save.SelectedAvatar)
                    .Then(() => { ObscuredPrefs.SetInt(maxSendedKey, maxReachedScore); });
            }
        }

        void OnFacebookLogin(FacebookLoginSuccess e)
        {
            UpdateLeaderboardsMetadata();
        }

        /// <summary>
        /// Reports the gems difference through the ban RPC. The client disconnects only when the
        /// server answers exactly "success".
        /// </summary>
        void OnGemsCheated(GemsCheatedEvent e)
        {
            var message = string.Format("Gems Diff: {0}", e.GemsDiff);
            BanMe(BanReason.GemsDiff, message)
                .Then(done =>
                      {
                          if (done)
                          {
                              NakamaClient.Disconnect();
                          }
                      });
        }

        #region FacebookService

        /// <summary>
        /// Resolves once the SDK is initialized and the app activation call has been made. If the
        /// SDK was already initialized, it resolves synchronously. It rejects if the init callback
        /// finds the SDK still uninitialized. GetFbMe, FbLogin and InviteFriends call it without
        /// waiting for the result.
        /// </summary>
        static IPromise InitFacebook()
        {
            var promise = new Promise();
            if (!FB.IsInitialized)
            {
                FB.Init(() =>
                        {
                            if (!FB.IsInitialized)
                            {
                                Debug.LogWarning("Failed to Initialize the Facebook SDK");
                                promise.Reject(new Exception("Failed to Initialize the Facebook SDK"));
                            }
                            else
                            {
                                FB.ActivateApp();
                                promise.Resolve();
                            }
                        });
            }
            else
            {
                FB.ActivateApp();
                promise.Resolve();
            }
            return promise;
        }

        /// <summary>
        /// The returned promise resolves with true when the user cancels, resolves with false after
        /// the Nakama link finishes, and rejects on other failures. The steps run in order: SDK
        /// login, the Graph /me request, storing the id and pushing metadata when it changed, then
        /// NakamaFacebookLink. That last step settles this outer promise itself.
        /// </summary>
        public static IPromise<bool> FacebookLogin()
        {
            var promise = new Promise<bool>();
            FbLogin()
                .Catch(e =>
                       {
                           if (string.Equals(e.Message, FbUserCancelled))
                           {
                               // A cancel counts as success with true, so callers can tell a
                               // deliberate cancel apart from a real failure.
                               promise.Resolve(true);
                           }
                           else
                           {
                               promise.Reject(e);
                           }
                       })
                .Then(GetFbMe)
                .Then(meResult =>
                      {
                          // The Facebook id is read from the "id" field of the /me reply.
                          _fbId = meResult.ResultDictionary["id"].ToString();
                          var lastFbId = ObscuredPrefs.GetString(PrefNames.FacebookId, string.Empty);
                          // Only a new or changed id is saved to prefs and sent to Nakama as user
                          // metadata. When the id is the same, the chain continues without calling
                          // the server.
                          if (string.IsNullOrEmpty(lastFbId) || !string.Equals(lastFbId, _fbId))
                          {
                              ObscuredPrefs.SetString(PrefNames.FacebookId, _fbId);
                              var metadata = new CloudUserMetadata(_fbId).ToJson();
                              return NakamaClient.UpdateMetadata(metadata);
                          }
                          return Promise.Resolved();
                      })
                .Then(() =>
                      {
                          // Receives the outer promise and resolves or rejects it itself. The
                          // promise it returns is not part of this chain.
                          NakamaFacebookLink(promise);
                      })
                .Catch(e =>
                       {
                           // A failure after the login (the Graph request, the metadata update)
                           // still settles the promise; one settled above stays as it is.
                           if (promise.CurState == PromiseState.Pending)
                           {
                               promise.Reject(e);
                           }
                       });
            return promise;
        }

        /// <summary>
        /// With no Facebook session, this rejects at once with "NeedFbLogin", the same message
        /// LoadOnlineSave uses. Otherwise it issues a GET to /me and resolves with the raw graph
        /// result, or rejects with the error text. The InitFacebook call is not awaited.
        /// </summary>
        static IPromise<IGraphResult> GetFbMe()
        {
            var promise = new Promise<IGraphResult>();

            if (!FB.IsInitialized)
            {
                InitFacebook();
            }

            if (!FB.IsLoggedIn)
            {
                promise.Reject(new Exception("NeedFbLogin"));

                return promise;
            }

            Debug.Log("fb/me start");
            FB.API("/me", HttpMethod.GET,
                   meResult =>
                   {
                       Debug.Log("fb/me complete");
                       if (!string.IsNullOrEmpty(meResult.Error))
                       {
                           Debug.LogErrorFormat("Fb Me error: {0}", meResult.Error);
                           promise.Reject(new Exception(meResult.Error));
                       }
                       else
                       {
                           promise.Resolve(meResult);
                       }
                   });

            return promise;
        }

        static IPromise FbLogin()
        {
            if (!FB.IsInitialized)
            {
                InitFacebook();
            }
            var promise = new Promise();
            // Without a Nakama connection the Facebook login is not attempted, and the promise
            // rejects with "NoInternet".
            if (!NakamaClient.Connected)
            {
                promise.Reject(new Exception("NoInternet"));
                return promise;
            }
            Debug.Log("Facebook login start");
            var perms = new List<string>
                        {
                            "public_profile",
                            "email",
                            "user_friends",
                        };

            // FocusLoosedByAppEvent is raised before the SDK opens its login flow.
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new FocusLoosedByAppEvent());
            FB.LogInWithReadPermissions(perms,
                                        fbLoginResult =>
                                        {
                                            // Success is judged by the SDK's login state after the
                                            // callback, not by fields of the result. A failed
                                            // login with the Cancelled flag set rejects with
                                            // FbUserCancelled; any other failure rejects with the
                                            // SDK's error text.
                                            if (!FB.IsLoggedIn)
                                            {
                                                Debug.LogErrorFormat("FB Login error: {0}", fbLoginResult.Error);
                                                if (fbLoginResult.Cancelled)
                                                {
                                                    promise.Reject(new Exception(FbUserCancelled));
                                                }
                                                else
                                                {
                                                    promise.Reject(new Exception(fbLoginResult.Error));
                                                }
                                            }
                                            else
                                            {
                                                Debug.Log("Facebook login success");
                                                promise.Resolve();
                                            }
                                        });
            return promise;
        }
        
        /// <summary>
        /// Makes the Nakama account match the Facebook id in _fbId. It fetches the profile if
        /// needed. If the profile has no Facebook id, it links. If the ids match, it does nothing.
        /// If they differ, it unlinks and then links. Every outcome is reported through the promise
        /// that is passed in, not through the returned one.
        /// </summary>
        static IPromise NakamaFacebookLink(Promise<bool> promise)
        {
            Debug.Log("NakamaFacebookLink start");
            // An immediately resolved start puts FetchSelf inside the chain, so its failures reach
            // the same Catch as the link calls.
            return new Promise((resolve, reject) =>
                               {
                                   resolve.Invoke();
                               })
                .Then(() =>
                      {
                          // The profile is fetched only when the client has none cached.
                          if (NakamaClient.Self == null)
                          {
                              return NakamaClient.FetchSelf();
                          }
                          return Promise.Resolved();
                      })
                .Then(() =>
                      {
                          if (string.IsNullOrEmpty(NakamaClient.Self.FacebookId))
                          {
                              return NakamaClient.LinkFacebook();
                          }
                          else if (string.Equals(_fbId, NakamaClient.Self.FacebookId))
                          {
                              return Promise.Resolved();
                          }
                          // Unlinking before linking leaves the account tied to the current
                          // Facebook id.
                          return NakamaClient.UnlinkFacebook().Then(NakamaClient.LinkFacebook);
                      })
                .Catch(exception =>
                       {
                           var nakamaEx = exception as NakamaException;
                           // The link-in-use error is the one case that is not a hard failure. The
                           // client disconnects and logs in through NakamaClient.FacebookLogin
                           // instead. On success it resolves the outer promise with false and
                           // raises FacebookLoginSuccess, the same as a normal link.
                           if (nakamaEx != null && nakamaEx.NError.Code == ErrorCode.UserLinkInuse)
                           {
                               NakamaClient.Disconnect();
                               NakamaClient.FacebookLogin()
                                   .Then(() =>
                                         {
                                             promise.Resolve(false);
                                             PersistentSingleton<EventManager>.Instance
                                                 .TriggerEvent(new FacebookLoginSuccess());
                                         })
                                   .Catch(linkException =>
                                          {
                                              var nex = linkException as NakamaException;
                                              if (nex != null)
                                              {
                                                  Debug.LogErrorFormat("Facebook link {0}:{1}",
                                                                       nex.NError.Code, nex.NError.Message);
                                              }
                                              // Every failure path turns the autosave preference
                                              // off, logs out of Facebook and rejects the outer
                                              // promise with the original exception.
                                              ObscuredPrefs.SetBool(PrefNames.AutosaveEnabled, false);
                                              FacebookLogout();
                                              promise.Reject(exception);
                                          });
                           }
                           else
                           {
                               ObscuredPrefs.SetBool(PrefNames.AutosaveEnabled, false);
                               FacebookLogout();
                               promise.Reject(exception);
                           }
                       })
                .Then(() =>
                      {
                          // Raising FacebookLoginSuccess also reaches OnFacebookLogin, which
                          // resends the leaderboard entries. The cloud-save check is started
                          // without waiting, and the outer promise resolves with false.
                          PersistentSingleton<EventManager>.Instance
                              .TriggerEvent(new FacebookLoginSuccess());

                          Debug.Log("Facebook linked");
                          CheckOnlineSaves();
                          promise.Resolve(false);
                      });
        }

        /// <summary>
        /// Logs out of Facebook, drops the Nakama session and returns a device login, so the game
        /// still has an online session without Facebook.
        /// </summary>
        public static IPromise FacebookLogout()
        {
            FB.LogOut();
            NakamaClient.Disconnect();
            return NakamaClient.DeviceLogin();
        }

        /// <summary>
        /// Does one step per call. If the SDK is uninitialized, it starts init and returns. If
        /// there is no login, it starts FacebookLogin and returns. Only when both are ready does it
        /// open the app invite dialog, so a player may need to trigger it more than once.
        /// </summary>
        public void InviteFriends()
        {
            if (!FB.IsInitialized)
            {
                InitFacebook();
                return;
            }

            if (!FB.IsLoggedIn)
            {
                FacebookLogin();
                return;
            }

            // The invite link is built from the SDK's app id. The callback raises
            // FocusLoosedByAppEvent and logs the raw result.
            FB.Mobile.AppInvite(new Uri(string.Format("https://fb.me/{0}", FB.AppId)), null,
                                inviteResult =>
                                {
                                    PersistentSingleton<EventManager>.Instance
                                        .TriggerEvent(new FocusLoosedByAppEvent());
                                    Debug.LogFormat("Invite result: {0}", inviteResult.RawResult);
                                });
        }

        #endregion FacebookService

        public static IPromise<List<LeaderboardData>> LoadPrestigeLeaderboard()
        {
            // Loads up to 200 entries from the prestige leaderboard.
            return NakamaClient.LoadLeaderboard(TopPrestigeLeaderboardId, 200, null, true);
        }

        public static IPromise<LeaderboardData> LoadMeInPrestigeLeaderboard()
        {
            return NakamaClient.LoadMeInLeaderboard(TopPrestigeLeaderboardId, true);
        }

        public static IPromise<List<LeaderboardData>> LoadTowerLeaderboard(string location)
        {
            // An unknown location is rejected locally with ArgumentException before any server
            // call.
            if (!TowerLeaderboardsIds.ContainsKey(location))
            {
                return Promise<List<LeaderboardData>>.Rejected(
                    new ArgumentException(
                        string.Format("location `{0}` not have leaderboard", location)));
            }
            return NakamaClient.LoadLeaderboard(TowerLeaderboardsIds[location], 200, null, false);
        }

        public static IPromise<LeaderboardData> LoadMeInTowerLeaderboard(string location)
        {
            // Uses the same location check as LoadTowerLeaderboard before asking for the player's
            // own entry.
            if (!TowerLeaderboardsIds.ContainsKey(location))
            {
                return Promise<LeaderboardData>.Rejected(
                    new ArgumentException(
                        string.Format("location `{0}` not have leaderboard", location)));
            }
            return NakamaClient.LoadMeInLeaderboard(TowerLeaderboardsIds[location], false);
        }

        /// <summary>
        /// Builds the friends ranking. It drops null entries, entries with no Facebook id and
        /// entries with negative prestige. It sorts the rest by prestige, highest first, and keeps
        /// the top 20. It then downloads all their pictures in parallel, assigns each by Facebook
        /// id, and gives the default avatar to anyone left without one. With no data the list stays
        /// empty, no downloads start, and an empty list is returned.
        /// </summary>
        public static IPromise<List<FbUser>> LoadFriendsLeaderboard()
        {
            var friends = new List<FbUser>();
            var promise = NakamaClient.LoadFriendsLeaderboard(TopPrestigeLeaderboardId, true)
                .Then(friendsData =>
                      {
                          if (friendsData.Count == 0)
                          {
                              return;
                          }
                          friends = new List<FbUser>();
                          foreach (var user in friendsData)
                          {
                              if (user == null
                                  || string.IsNullOrEmpty(user.FacebookId)
                                  || user.Prestige < 0)
                              {
                                  continue;
                              }
                              friends.Add(user);
                          }
                          friends.Sort((user1, user2) =>
                                       {
                                           // Only the sign of the difference is returned. Example:
                                           // user1 at 120 and user2 at 300 gives 180, which is
                                           // above 0, so the comparer returns 1 and user1 sorts
                                           // after user2. Higher prestige therefore comes first.
                                           var compareValue = user2.Prestige - user1.Prestige;
                                           if (compareValue > 0)
                                           {
                                               return 1;
                                           }
                                           if (compareValue < 0)
                                           {
                                               return -1;
                                           }
                                           return 0;
                                       });
                          if (friends.Count > 20)
                          {
                              // The cap is applied after sorting, so the 20 highest are the ones
                              // kept.
                              friends = friends.GetRange(0, 20);
                          }
                      })
                .ThenAll(friendsData =>
                         {
                             // ThenAll waits for every download. LoadFbAvatar never rejects, so
                             // one missing picture cannot fail the whole list.
                             var promises = new List<IPromise<KeyValuePair<string, Sprite>>>();
                             foreach (var friend in friends)
                             {
                                 promises.Add(LoadFbAvatar(friend.FacebookId));
                             }
                             return promises;
                         })
                .Then(pairs =>
                      {
                          foreach (var pair in pairs)
                          {
                              var pair1 = pair;
                              // Download results are matched back to friends by Facebook id, not
                              // by position.
                              var friend = friends.Find(user => string.Equals(pair1.Key, user.FacebookId));
                              if (friend != null) friend.Avatar = pair.Value;
                          }

                          foreach (var friend in friends)
                          {
                              if (friend.Avatar == null)
                              {
                                  // Friends whose download failed or timed out get the default
                                  // sprite from the settings loaded in Awake.
                                  friend.Avatar = _settings.DefaultFbAvatar;
                              }
                          }
                          return friends;
                      });

            return promise;
        }
        /// <summary>
        /// Always resolves, never rejects. The value is the id paired with the downloaded sprite,
        /// or with null on a Graph error, on a reply without a texture, or after a 5-second
        /// timeout. The timeout clock is ticked by this object's Update. The first outcome wins,
        /// and later ones are ignored through the pending-state check.
        /// </summary>
        static IPromise<KeyValuePair<string, Sprite>> LoadFbAvatar(string fbId)
        {
            var promise = new Promise<KeyValuePair<string, Sprite>>();

            Debug.LogFormat("[{1:O}] LoadFbAvatar start for: {0}", fbId, DateTime.Now);
            var clock = new Clock();
            // On timeout, the promise resolves with a null sprite and the Graph reply is ignored
            // if it arrives later.
            clock.OnClockExpired += () => promise.Resolve(new KeyValuePair<string, Sprite>(fbId, null));
            clock.Reset(5);
            clock.Unpause();
            _timers.Add(clock);

            // Requests the user's square 150×150 profile picture.
            var path = string.Format("/{0}/picture?redirect=true&type=square&width=150&height=150", fbId);
            FB.API(path, HttpMethod.GET, result =>
            {
                // Pausing the clock cancels the timeout and lets Update drop it from _timers.
                clock.Pause();
                if (promise.CurState != PromiseState.Pending)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogErrorFormat("LoadFbAvatar for {0} error:\n{1}", fbId, result.Error);
                    promise.Resolve(new KeyValuePair<string, Sprite>(fbId, null));
                }
                else if (result.Texture != null)
                {
                    Debug.LogFormat("LoadFbAvatar {0} success", fbId);
                    // The sprite covers the whole texture, and its pivot is at the bottom-left
                    // corner.
                    var image = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width,
                                                                 result.Texture.height), Vector2.zero);
                    var pair = new KeyValuePair<string, Sprite>(fbId, image);
                    promise.Resolve(pair);
                }
                else
                {
                    Debug.LogErrorFormat("LoadFbAvatar {0} success, but not have texture", fbId);
                    promise.Resolve(new KeyValuePair<string, Sprite>(fbId, null));
                }
            });

            return promise;
        }

        /// <summary>
        /// Prestige is sent as a whole number scaled by 100 and rounded down, which keeps two
        /// decimals. Example: 12.345 becomes 1234.5 and then 1234. The unscaled value is saved as
        /// last sent only after the server accepts the entry.
        /// </summary>
        public static IPromise SendTopPrestige(double prestige, string displayName, string avatar)
        {
            var prestigeToSend = (long)Math.Floor(prestige * 100);
            return NakamaClient.SetLeaderboardValue(TopPrestigeLeaderboardId, prestigeToSend,
                                                    displayName, avatar)
                .Then(() =>
                      {
                          ObscuredPrefs.SetDouble(PrefNames.LastPrestigeSended, prestige);
                      });
        }

        public static IPromise SendTowerBestResult(long value, string location, string displayName,
                                                   string avatar)
        {
            if (!TowerLeaderboardsIds.ContainsKey(location))
            {
                return Promise.Rejected(new ArgumentException(
                    string.Format("location `{0}` not have leaderboard", location)));
            }
            return NakamaClient.SetLeaderboardValue(TowerLeaderboardsIds[location],
                                                    value, displayName, avatar);
        }

        /// <summary>
        /// Sends the current crowns only when they differ from the last accepted value by more than
        /// 0.01. Example: last sent 10.00 and now 10.005 sends nothing, while 10.02 sends. The
        /// stored default of 0 means the first check sends any prestige above 0.01. Without a local
        /// save, nothing is sent.
        /// </summary>
        void CheckPrestigeSending()
        {
            var savedPrestige = ObscuredPrefs.GetDouble(PrefNames.LastPrestigeSended, 0);
            var realPrestige = PersistentSingleton<ScoreSystem>.Instance.AllCrowns;
            if (Math.Abs(realPrestige - savedPrestige) > 0.01)
            {
                var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
                if (save != null)
                {
                    SendTopPrestige(realPrestige, save.PlayerDisplayName, save.SelectedAvatar);
                }
            }
        }

        /// <summary>
        /// Resends every leaderboard entry with the name and avatar from the last save. Prestige
        /// goes first. Only after it succeeds does each unlocked, visible location resend its best
        /// sent tower score under the current UTC key. Scores of 0 are skipped.
        /// </summary>
        void UpdateLeaderboardsMetadata()
        {
            var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
            var scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            SendTopPrestige(scoreSystem.AllCrowns, save.PlayerDisplayName, save.SelectedAvatar)
                .Then(() =>
                      {
                          foreach (var location in scoreSystem.LocationsList.Locations.Array)
                          {
                              if (!location.Unlocked || location.Hidden)
                              {
                                  continue;
                              }
                              var towerMax =
                                  ObscuredPrefs.GetInt(PrefNames.MaxSendedTowerTop(location.Name, DateTime.UtcNow), 0);
                              if (towerMax > 0)
                              {
                                  SendTowerBestResult(towerMax, location.Name,
                                                      save.PlayerDisplayName, save.SelectedAvatar);
                              }
                          }
                      });
        }

        #region online saves

        public void SendSaveToCloud(OnlineSaveData saveData, string record)
        {
            // Runs as a coroutine on this MonoBehaviour, so the save is sent only while this
            // object is active.
            StartCoroutine(SendSaveToCloudCoroutine(saveData, record));
        }

        IEnumerator SendSaveToCloudCoroutine(OnlineSaveData saveData, string record)
        {
            var compressJob = new SaveCompressJob(saveData);
            compressJob.Start();
            // The coroutine resumes only after the compression job's wait completes. An empty
            // result means nothing is written.
            yield return compressJob.WaitFor();
            if (string.IsNullOrEmpty(compressJob.SaveString))
            {
                yield break;
            }
            // The write is started without waiting for its outcome.
            NakamaClient.WriteBucketValue(NakamaSaveBucket, NakamaSaveCollection, record,
                                          compressJob.SaveString);
            yield break;
        }

        /// <summary>
        /// Without a Facebook login, this rejects with "NeedFbLogin". Otherwise it reads the
        /// Facebook save record. An empty record gives a null save and false. A stored save is
        /// parsed, and the flag is true when its device id differs from the NakamaUsedId stored
        /// locally.
        /// </summary>
        public static IPromise<KeyValuePair<OnlineSaveData, bool>> LoadOnlineSave()
        {
            if (!FB.IsLoggedIn)
            {
                return Promise<KeyValuePair<OnlineSaveData, bool>>.Rejected(new Exception("NeedFbLogin"));
            }
            return NakamaClient.ReadBucketValue(NakamaSaveBucket, NakamaSaveCollection, NakamaSaveFbRecord)
                .Then(result =>
                      {
                          OnlineSaveData saveData = null;
                          var isDifferent = false;
                          if (!string.IsNullOrEmpty(result))
                          {
                              saveData = CloudSaveRecord.FromJson(result);
                              isDifferent = !string.Equals(ObscuredPrefs.GetString(PrefNames.NakamaUsedId),
                                                           saveData.DeviceId);
                          }
                          return new KeyValuePair<OnlineSaveData, bool>(saveData, isDifferent);
                      });
        }

        /// <summary>
        /// Offers the sync popup only when the online save comes from another device and has not
        /// been offered before. Saves are identified by a fingerprint of device id, gems with no
        /// decimals, and prestige with two decimals, joined by underscores. Example: gems 150 and
        /// prestige 12.3 end the fingerprint with "_150_12.30".
        /// </summary>
        static IPromise CheckOnlineSaves()
        {
            return LoadOnlineSave()
                .Then(result =>
                      {
                          var onlineSave = result.Key;
                          var isDifferent = result.Value;
                          var localSave = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
                          // Without both a local and an online save, there is nothing to compare.
                          if (localSave == null || onlineSave == null)
                          {
                              return Promise.Resolved();
                          }
                          var lastCheckedData = ObscuredPrefs.GetString(PrefNames.LastCloudSaveData, string.Empty);
                          var onlineData = string.Format("{0}_{1:F0}_{2:F2}", onlineSave.DeviceId,
                                                         onlineSave.Gems, onlineSave.Prestige);
                          var alreadyChecked = string.Equals(lastCheckedData, onlineData);

                          if (!alreadyChecked && isDifferent)
                          {
                              // The fingerprint is stored before the popup opens, so the same
                              // online save is not offered again, whatever the player chooses.
                              ObscuredPrefs.SetString(PrefNames.LastCloudSaveData, onlineData);

                              PersistentSingleton<MainUiSystem>.Instance
                                  .AddPopupAsLast(Popups.SaveSync, false, null, null);
                              Singleton<SaveSyncPopup>.Instance.SetOnlineSave(onlineSave);
                              Singleton<SaveSyncPopup>.Instance
                                  .SetTitle(isDifferent ? SaveSyncPopup.TitleType.Detected
                                                        : SaveSyncPopup.TitleType.Load);
                              // Accepting the popup resets the game with the online save.
                              Singleton<SaveSyncPopup>.Instance.OnClickYes = () =>
                                  PersistentSingleton<DataShareSystem>.Instance.ResetGameWithSave(onlineSave);
                          }

                          return Promise.Resolved();
                      });
        }

        #endregion online saves

        #region get time

        /// <summary>
        /// The RPC reply is read as seconds since the Unix epoch and added to
        /// TimeHelper.UnixStartTime. Example: a reply of "60" gives that start time plus one
        /// minute. A non-numeric reply makes long.Parse throw inside the chain.
        /// </summary>
        public IPromise<DateTime> GetOnlineTime()
        {
            return NakamaClient.CallRpc(GetTimeRpcName, "{}")
                .Then(result =>
                      {
                          var serverTime =
                              long.Parse(result);
                          return TimeHelper.UnixStartTime.AddSeconds(serverTime)
                              .ToUniversalTime();
                      });
        }

        const string GetTimeRpcName = "get_time";

        #endregion

        #region Ban me

        const string BanMeRpcName = "ban_me";

        /// <summary>
        /// Sends a JSON body built by hand. The doubled braces are format escapes, the reason is
        /// sent as its integer value, and the message is inserted as is inside quotes. The promise
        /// resolves true only when the reply is exactly "success".
        /// </summary>
        public IPromise<bool> BanMe(BanReason reason, string additionalInfo = "")
        {
            var data = string.Format("{{\"Reason\": {0}, \"Message\": \"{1}\"}}", (int)reason, additionalInfo);
            return NakamaClient.CallRpc(BanMeRpcName, data)
                .Then(result => string.Equals(result, "success"));
        }

        #endregion

        #region Generate bots

        public void GenerateBots()
        {
            // Runs the generator as a coroutine on this object.
            StartCoroutine(GenerateBotsCorotine());
        }

        /// <summary>
        /// Writes prestige entries for a fixed set of custom ids, one login at a time. For each id
        /// it logs in, sets a random score with a random avatar and region under the name "Test
        /// User" plus the index, and disconnects. It waits for that round trip before moving on.
        /// The player's own session is dropped first, and the client is left disconnected at the
        /// end.
        /// </summary>
        public IEnumerator GenerateBotsCorotine()
        {
            const string CurrentLeaderboardId = CloudService.TopPrestigeLeaderboardId;
            var ids = new[]
                      {
                          "818b537f-b201-428f-ab80-daea0e7c796b",
                          "f099d696-9d06-4a2d-aa8b-371a358da299",
                          "cc254d96-aa2d-4e30-874b-8ab7879fa882",
                          "5777cdc9-29bf-494b-8b4c-28a00e2d5e75",
                          "3786e89c-2899-422d-bc9f-aae226b792bd",
                          "7c20186d-5cb6-4ed7-9022-257e8b4bbb27",
                          "87598da0-3fbc-449b-8e84-b7044b14ef8c",
                          "f855d758-5038-4507-9fec-015250e9590d",
                          "7212db3f-6b2b-434d-afb4-e1ac64792265",
                          "ecf8a46a-caae-44c5-b2ec-6bfc34096f4c",
                          "319a2c25-cc49-448c-b566-5d4248e2c4bc",
                          "275c0a16-e05c-48a5-a636-fc6bf7855412",
                          "29692bfa-d0be-406d-be7f-f3f9aab6f404",
                          "9ce9ea9b-fbfc-4517-a267-0912abaf0c01",
                          "dc0869bb-c9cf-4afa-bc32-eb3f1b175f58",
                          "121cfb44-5e16-4c62-9910-9b75cea4e525",
                          "8d8c6483-f272-4819-a58d-d43cc5cd4929",
                          "f8e89ff0-14a7-4a3c-aea7-e94f86483685",
                          "52e9cf53-b4b7-4e46-b739-624acd8222b2",
                          "aebe01d5-0a44-48c7-91d5-899bde86df8e",
                          "9b881626-915c-4344-bf37-d63672772389",
                          "e991d30d-93c2-4cd8-ae9d-0de0383b8865",
                          "8014ad86-f800-4538-b2a2-19f09626d6d6",
                          "f1c5cf5c-58ad-4b69-9a62-3823dbde7e2e",
                          "daf146b3-b983-4dae-baf6-c80052675f4d",
                          "35d92951-5cb5-4b01-a769-526a74e088c9",
                          "a79f3893-4da2-441f-9625-dcfeab2e6b7b",
                          "9d4ed441-8fe4-41aa-84f9-85ae41add73e",
                          "f575bb63-b5d4-46ce-9a65-2dadd44bf224",
                          "d1380ae3-38dc-42c8-9950-67d8d2bcec56",
                          "9214619f-a301-4b1b-bbc0-c5252449ee09",
                          "04e5d339-eabb-41a6-8e2a-8fb31eea54d2",
                          "f46bd8d6-fa11-47d5-bce1-a0ce7adcfdac",
                          "f67b5917-c5d8-4375-b5d3-eb210a00b2c8",
                          "9fc843e5-f60e-4321-81f7-7f8a588e2a8b",
                          "47fc08ce-baa2-4db4-a09b-b69f571a5a6e",
                          "324edd84-1c3d-446f-b1b2-fdb4c30d29cc",
                          "0d4203ad-97e0-42fe-b992-e3d981590c70",
                          "6d15d327-7013-44ea-9b10-ae8ebf445c35",
                          "ad344dfb-abb9-482f-b827-d2739117dbbb",
                          "4b096357-d93c-4da3-b25e-83d0439ef916",
                          "280c09d3-2687-4535-9f10-3d09386bc73c",
                          "17c630f1-fdbd-4d09-bff2-e05b26bc4316",
                          "bc29cb97-0d70-4bda-ad06-b9c2af4daa9d",
                          "907c15c6-6210-4e7e-9066-c2b79f113968",
                          "e6314337-8549-4f39-8073-1a36b3f488fb",
                          "4925867d-b91e-4bd7-bf4d-3c68c6f6f4ab",
                          "f712d58b-60cb-4e7b-91ca-abf3be5cc345",
                          "6102825f-c606-40f6-bd90-195c79267422",
                          "bee7884e-01de-4dc6-9825-7e99cae73758",
                          "f538986d-d50b-4082-b813-4e645fec0269",
                          "6b16c1b4-0d42-4628-8cf7-b9471176e6c8",
                          "a5286d02-b096-423a-ab6a-fc663aa22e13",
                          "493e68a5-0e34-4f36-a1df-10a274f370cd",
                          "fd39855c-4559-44dd-bac3-d36e0386d5b8",
                          "f5a8bf4d-682a-45ce-a5c6-0f950242d0f5",
                          "295780b8-a919-446d-a668-97743e9befc0",
                          "54a11ab4-3cb6-483c-8de0-8c34f89d2c76",
                          "284337b5-0d3b-4bcd-ba55-837a12926bc7",
                          "4b704a3b-da5e-48cc-905a-e81ee436d2c7",
                          "d662819a-3f96-4cce-9cb2-d6f3c24f9c9a",
                          "048c61a4-770d-4195-a885-59191bd614fb",
                          "01a9dd4d-8d70-4f8f-863d-d5a356a80f5b",
                          "609b4d8a-6c94-402e-a0cd-b64f611709af",
                          "ea0846da-8aa2-434e-8892-dd24420fcba8",
                          "c5f468cf-7ee7-4e79-8a60-fe17a6b5f107",
                          "46f99ecd-3a14-4820-a2e7-eda6d12fec27",
                          "9e673f8c-6eac-4f5d-8fb5-ed4e226e43ea",
                          "70a2f24c-8412-4001-9ba8-d4c87569819e",
                          "e1bea8d7-5e59-4d5c-b87d-6764e615d633",
                          "5efb3868-900f-4ab4-af53-6c7b09544abf",
                          "e3bc10aa-b48c-4994-ac53-db3a5d2e0f00",
                          "47ba6a04-e949-451c-9ddb-e7045e2edc50",
                          "7b189996-eb3c-4a8e-94af-b4a41693dbe0",
                          "2d3196e5-f277-4b74-9169-9cec843d5753",
                          "f18e999f-6f6d-40df-b754-d64d8b28db3a",
                          "504e8e65-fe31-4ea0-abdc-f1677e613694",
                          "64d18599-7319-43af-a9aa-ea4ad2133254",
                          "47446ce4-0422-45f3-bd75-f142b0b753cf",
                          "ccbeac41-4814-48b8-8b6d-34d235a01479",
                          "5cf7cb77-0d97-4bbc-a58d-e33df51d9d46",
                          "396c1546-ff3b-4198-b9ca-8df91c68ce3a",
                          "146026b3-76b1-435f-be65-02a1e3bcc6cf",
                          "a84a4927-6e8a-431b-b6c2-8ac2e7218f19",
                          "0c0426f5-e00a-44bb-bcd2-f99344aceb1d",
                          "b2908147-d8d4-4f81-9c37-854def4bb088",
                          "5996702b-0caf-46cc-8b8d-67f06e5b56f6",
                          "f0f2fc84-4c6e-4b2e-840f-19943f058f67",
                          "af1a8e29-ec76-4fb8-8dc7-29f3adf9b283",
                          "89c3c96a-2719-440e-80ff-4b0e047bf474",
                          "74e5fa9e-fa92-4e0d-8b46-9bebdf6b1a39",
                          "aa68ca3a-045e-4a18-b67e-48b7ff113e75",
                          "aa6a28ec-720e-4d7b-adf4-26660bb086a0",
                          "407ea815-1122-4701-8807-9f1f659b4852",
                          "08c1845f-d1c6-4ced-8a62-8ab8163a6666",
                          "9ac6ba6d-7607-4046-97b2-42443bebe24a",
                          "9a6e7f9d-0dfa-4227-bf67-5030561adece",
                          "b8e27658-f66d-46cb-9549-8be1db12895b",
                          "d5e68c93-04cc-4e38-a20c-777b81ad194c",
                          "d3e053ee-7ca1-4309-b99b-a9b3ced8baaa",
                          "96a233d3-77a7-40ec-98de-e02c8b95d1b2",
                          "103769e3-a959-4ebf-a827-5a23a4e17a49",
                          "bb4ddb25-6d75-413a-9601-5cb55f9219ac",
                          "ff5d272c-5cff-4df5-8f74-e81b7cd812ae",
                          "2ba4a6b7-13ba-4358-8657-974bebd5ff57",
                          "9830877e-96fd-4ecc-bba6-f0b3a2b5e6a9",
                          "2094cee9-2bfa-4270-bf8e-05293b780de0",
                          "affc36ef-1c25-4963-b4d6-24aa80aa990f",
                          "5a896b05-f0b2-40b7-b0f4-ab63d440575c",
                          "d94ff3e0-89fc-4bd7-964f-8041af127d64",
                          "d51e8d44-41ed-49e5-a50e-d0c638851071",
                          "a2db3b1b-bcc4-46aa-ae0f-d7b4d0bfb268",
                          "6104044a-e99c-4724-9fee-8ed9f02f7339",
                          "1f4b8cd5-530a-463f-8d68-c24501fc218f",
                          "b80e0172-b05d-4207-9561-16b845907da0",
                          "4d157cbf-4814-4e7b-85f3-229957eb739f",
                          "0208c684-26b9-45cd-a395-892560c2d5a2",
                          "4aeff32e-0292-4f5b-b3a5-806166884964",
                          "e3f1d796-d0fc-4dec-b8fb-d982fd96bdde",
                          "1498491d-9ac7-4275-b4f3-5aa2d29f2723",
                          "5daf623f-c56e-4791-9019-9ae30fe7c913",
                          "446e7553-3318-4e49-9d0f-43c77acaa9c6",
                          "9fa44b15-e960-432e-ae12-0c1c44bcda1f",
                          "9c4dff71-95fd-4c8d-9e71-7906388958db",
                          "88f8e729-a8b2-4722-909a-09d8451ca11b",
                          "4a494bc6-689c-4a06-b098-510bf32d89bf",
                          "21970ae1-b433-404f-ac6f-dbacb6d8905f",
                          "73478d4d-d26a-401c-9f2c-9562a054c37b",
                          "263da0e1-96ab-4146-9e14-80eb300cbe99",
                          "7b694a47-9ed1-498b-b0e7-7580f025ab46",
                          "d63188f5-c14e-428e-bed3-432a85cba486",
                          "295ed0e5-4b75-4a3b-824a-57b5d7446a36",
                          "3efe7b27-939d-47a0-9045-0ce7746fafda",
                          "250a38ec-236b-4f72-bebc-89620a426ba1",
                          "0f4568e5-5923-4277-b7c2-51d39119a3e3",
                          "be86bbdf-bb31-41ff-919f-128267b4fe7f",
                          "f37da28a-a1e7-4027-80ba-c4019e2c5136",
                          "0b29174a-c0d1-44e7-ac02-371b28d53f77",
                          "5cea8723-5b7f-4071-85da-151fee6e1fd0",
                          "35f527f3-b4e3-4caf-af5f-305be9f3d953",
                          "fd733940-1a92-4409-b2a8-8740af036203",
                          "76708927-bed3-45f8-9280-ea7f9f97dcc1",
                          "8f68c8d7-1c04-4976-ada2-0456a5eaa5d5",
                          "50df3f27-9a97-45d6-9058-6b9d7ba1c8e0",
                          "ee0cc327-6692-4668-9f78-a0fe5e65fd01",
                          "3cd70bc4-473d-42b7-93d5-617badbdb056",
                          "8e046422-89f4-4dfc-967f-a91d44142e4a",
                          "2dc29845-6b74-45b6-bc5b-cef243ef28e0",
                          "033cb721-7cf7-401e-9f98-387b57de5128",
                          "bb3b02ac-62db-42a2-a0b0-f0569d58ba95",
                          "67fc3927-e845-4f47-bc8f-a8e94deb5cff",
                          "0191cfcf-b63b-4697-ba04-7a8c7781408b",
                          "536c318a-4f32-4a27-aa73-5adb8f55e172",
                          "32b28a41-8ef2-4cbb-8221-b8255d447812",
                          "6224648f-45f0-453c-9930-fcc94e36434d",
                          "2ec8b3d5-a279-47d5-8835-86967c2ee1c0",
                          "8b1c5b2e-adc2-47c1-bdc3-f150ea211ecc",
                          "3c2d57e1-f5f4-4a45-9399-b632fb62a884",
                          "54e97e8b-6f74-4da8-8ee6-f03f2d5047f5",
                          "5da91648-71e8-4c42-877a-10dbd3c7ca67",
                          "dfdff96e-fff7-478e-9214-fded8913b29b",
                          "9d3958db-44c2-47ca-9e10-0d8a867b681d",
                          "abd36461-c85b-4d95-a4c3-fb848aa94336",
                          "11d5712d-74bb-4254-a82d-fca459bce7d8",
                          "bd6cd957-25df-45d2-a762-de9f6a7ec328",
                          "63f92ff4-bf20-42ad-9358-6082d1ddd205",
                          "a9ab3ed7-adbb-42ae-be52-2270a0741d0b",
                          "ef81baa8-5029-4dbb-ad8b-fbb3f5df8299",
                          "4c4d23d6-f331-41bb-88c9-5e451b1817c2",
                          "b4c77451-b3ec-4592-8e9c-50261f83f09e",
                          "01b796c1-2285-4031-8820-08066c1ae037",
                          "f58aa998-3abf-46d8-ac59-af35ebfdbebd",
                          "343e5b4a-34b3-47e7-bc72-278ecc831ada",
                          "6d9dafae-af43-4cc2-948b-fa4b3f3501dc",
                          "b6301c98-8e59-42d4-ba21-804f6bf68b5a",
                          "f2be540c-41b9-45d2-b8dd-1e4da7f3a2c3",
                          "734c03ba-a3e7-4a7e-80ab-9e0d96217b48",
                          "4feaa82b-545e-440a-bcaf-d7cf52726487",
                          "017834fa-3694-481a-b1eb-56405a9eb760",
                          "688650c3-0452-464c-a8e1-5a9149ee2be7",
                          "db132170-aaee-4a73-901d-4e417bb0109c",
                          "212da172-4dd7-46dc-9ce6-8525c0cb370c",
                          "9c8f6309-9d5c-40df-95ef-3743ac0e8694",
                          "15abb21b-5db1-4365-acfa-8c94a997dad6",
                          "54071dcb-9afa-45b5-b3ed-0b2dac8757c5",
                          "ab9227b8-5f25-4516-8474-9bb632b4a6fd",
                          "d40a8e35-7211-497d-9e76-3e9c51b57972",
                          "b826d893-7379-4eae-933c-3459227148ef",
                          "f67f96ce-7b1f-4e88-91c4-e0d2b65cc300",
                          "8412f894-6dae-419a-af85-09aeef298e03",
                          "a91e457d-9d7b-4d54-9f03-41111826c97e",
                          "5cd44ad1-4f22-43f9-b782-7f066c6737d8",
                          "dfee223d-08ab-43b5-862a-fb037fb43516",
                          "48e7589c-b378-4619-b334-35c0c621fdf9",
                          "2ba30583-8fcf-4642-981f-d550b3ee4a31",
                          "c7b22c2e-81ac-4815-af62-089e8faa5d9f",
                          "ca138f9f-54ab-4e12-a07e-b7928e5c0e2b",
                          "edd48d3a-9b96-45da-9c79-230632c3596f",
                          "f1545a28-0e63-4fb9-826e-e0dbaa6bddb7",
                          "a2ce9a52-e5ae-40dd-aecd-96e81f612be2",
                          "71e075b3-721e-47a6-8e69-3240bec924cd",
                          "ae78413c-20b8-439a-b123-bd4b004c2d12",
                          "7c06be32-64ac-4054-9648-190778fa7ea9",
                          "87d3ed71-99ef-423b-a317-0c29d22823fb",
                          "9ccfb9d2-f3a6-4bed-96aa-7339dc00d96a",
                          "595d815e-db18-4f65-bcaf-7fbed2f5531e",
                          "de277c06-0a08-4c9d-87a3-928450aa049e",
                          "d191d187-d9c5-4f51-9c5b-ddca158953d5",
                          "c7d2cfcc-06b8-4224-a553-11cb35d69ba4",
                          "af83ca11-b003-418b-b826-ebd796aaa87d"
                      };
            // Avatar and region names are drawn from these lists at random for each entry.
            string[] avatarsList = { "FireMan", "Dracula", "ElfWoman", "ElfMan", "MexicanGuy", "GermanGirl", "Teenager", "Basketball", "Punk" };
            string[] locList = { "INT", "RU", "US", "GB" };
            // The current session is closed before the custom logins start, and the next frame is
            // awaited.
            NakamaClient.Disconnect();
            yield return null;
            for (var i = 0; i < ids.Length; i++)
            {
                var id = ids[i];
                var username = string.Format("Test User {0}", i);
                var avatar = avatarsList[UnityEngine.Random.Range(0, avatarsList.Length)];
                var location = locList[UnityEngine.Random.Range(0, locList.Length)];
                // The integer overload of Random.Range excludes its upper bound, so scores fall
                // between 1000 and 9999.
                var score = UnityEngine.Random.Range(1000, 10000);
                // Cleared by either the final Then or the Catch, so a failing id does not stall
                // the loop.
                var wait = true;
                NakamaClient.CustomLogin(id)
                    .Then(() => NakamaClient.SetLeaderboardValue(CurrentLeaderboardId,
                                                                 score, username,
                                                                 avatar, location))
                    .Then(() => NakamaClient.Disconnect())
                    .Then(() => { wait = false; })
                    .Catch(e => { wait = false; });
                // Holds the coroutine until the current id's chain has finished, so two logins
                // never overlap.
                yield return new WaitUntil(() => !wait);
            }
            yield return null;
            Debug.Log("Complete");
        }
        #endregion
    }
}
