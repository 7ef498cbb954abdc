// Stand-in for the Facebook SDK for Unity (7.x), Facebook.Unity.FB: a sign-in stand-in. Login
// succeeds as a local user whose id and name come from settings (FACEBOOK_USER_ID, default
// "10000000001"; FACEBOOK_USER_NAME, default "Player"); its friends are the Facebook ids in
// FACEBOOK_USER_FRIENDS (comma-separated), which the Nakama stand-in takes on a Facebook sign-in or
// link. The Graph calls the game makes answer from that user; no request leaves the machine.
// Callbacks arrive on the next frame, as the SDK's do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>Called when FB.Init has finished.</summary>
    public delegate void InitDelegate();

    /// <summary>Receives the result of an SDK call.</summary>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>The HTTP method of a Graph API call.</summary>
    public enum HttpMethod
    {
        GET
    }

    /// <summary>
    /// The SDK's entry point. The login is kept "on the device" (in this process) across a reset of
    /// the world, as the SDK keeps its token; IsLoggedIn is true again once FB.Init has completed.
    /// The public static switches and ResetAll are for tests.
    /// </summary>
    public static class FB
    {
        private const string DefaultUserId = "10000000001";
        private const string DefaultUserName = "Player";

        private static bool _initCalled;
        private static bool _initialized;
        private static AccessToken _token;
        private static string _userName;
        private static string[] _friendIds;

        static FB()
        {
            EngineLoop.Resetting += OnResetting;
        }

        /// <summary>Test switch: the next login is cancelled by the user (consumed by that login).</summary>
        public static bool NextLoginCancelled { get; set; }

        /// <summary>Test switch: when set, the next login fails with this error (consumed by that login).</summary>
        public static string NextLoginError { get; set; }

        /// <summary>The app id of the stand-in's Facebook app.</summary>
        public static string AppId
        {
            get { return "100000000000001"; }
        }

        public static bool IsInitialized
        {
            get { return _initialized; }
        }

        /// <summary>True once FB.Init has completed while a login is kept on the device.</summary>
        public static bool IsLoggedIn
        {
            get { return _initialized && _token != null; }
        }

        /// <summary>The token of the kept login, or null (also before FB.Init has completed).</summary>
        internal static AccessToken CurrentToken
        {
            get { return IsLoggedIn ? _token : null; }
        }

        /// <summary>Initialises the SDK; the callback runs on the next frame.</summary>
        public static void Init(InitDelegate onInitComplete)
        {
            _initCalled = true;
            EngineLoop.Later(() =>
            {
                _initialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        /// <summary>Logs the app activation; nothing is sent.</summary>
        public static void ActivateApp()
        {
            RequireInit();
        }

        /// <summary>
        /// Logs in as the local user from the settings, unless a test switch makes this login be
        /// cancelled or fail. The result arrives on the next frame.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            RequireInit();
            bool cancelled = NextLoginCancelled;
            string error = NextLoginError;
            NextLoginCancelled = false;
            NextLoginError = null;

            EngineLoop.Later(() =>
            {
                FacebookResult result;
                if (cancelled)
                {
                    result = new FacebookResult {Cancelled = true, RawResult = "{\"cancelled\":true}"};
                }
                else if (!string.IsNullOrEmpty(error))
                {
                    result = new FacebookResult {Error = error, RawResult = JsonConvert.SerializeObject(new Dictionary<string, object> {{"error", error}})};
                }
                else
                {
                    string id = Setting("FACEBOOK_USER_ID", DefaultUserId);
                    _token = new AccessToken(id, id);
                    _userName = Setting("FACEBOOK_USER_NAME", DefaultUserName);
                    _friendIds = permissions.Contains("user_friends")
                        ? Setting("FACEBOOK_USER_FRIENDS", string.Empty).Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries)
                        : new string[0];
                    var data = new Dictionary<string, object> {{"user_id", id}, {"access_token", id}};
                    result = new FacebookResult {ResultDictionary = data, RawResult = JsonConvert.SerializeObject(data)};
                }

                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        /// <summary>Forgets the login at once, as the SDK does.</summary>
        public static void LogOut()
        {
            RequireInit();
            _token = null;
            _userName = null;
        }

        /// <summary>
        /// A Graph API call answered here: "/me" (with any "?fields=..." suffix) gives the logged-in
        /// user's id and name; "/{id}/picture..." gives a blank texture; anything else is an error.
        /// The result arrives on the next frame.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            RequireInit();
            EngineLoop.Later(() =>
            {
                var result = AnswerGraph(query ?? string.Empty);
                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        /// <summary>Test reset: forgets the login and the switches as well as the frame state.</summary>
        public static void ResetAll()
        {
            OnResetting();
            _token = null;
            _userName = null;
        }

        /// <summary>
        /// The Facebook ids of the friends of the login that holds the token (none for another
        /// token), if the login was granted user_friends: what a server learns with the token.
        /// </summary>
        internal static string[] FriendIds(string tokenString)
        {
            return _token != null && _token.TokenString == tokenString ? _friendIds : new string[0];
        }

        private static FacebookResult AnswerGraph(string query)
        {
            int q = query.IndexOf('?');
            string path = (q >= 0 ? query.Substring(0, q) : query).Trim('/');
            var parameters = ParseQuery(q >= 0 ? query.Substring(q + 1) : string.Empty);
            string[] parts = path.Split('/');

            if (parts.Length == 1 && parts[0] == "me")
            {
                var token = CurrentToken;
                if (token == null)
                {
                    return GraphError("An active access token must be used to query information about the current user.");
                }

                var data = new Dictionary<string, object> {{"id", token.UserId}, {"name", _userName}};
                return new FacebookResult {ResultDictionary = data, RawResult = JsonConvert.SerializeObject(data)};
            }

            if (parts.Length == 2 && parts[0].Length > 0 && parts[1] == "picture")
            {
                int width = ParseSize(parameters, "width");
                int height = ParseSize(parameters, "height");
                return new FacebookResult
                {
                    ResultDictionary = new Dictionary<string, object>(),
                    RawResult = string.Empty,
                    Texture = new Texture2D(width, height) {name = parts[0] + "_picture"}
                };
            }

            return GraphError("The stand-in Graph API does not answer '" + query + "'.");
        }

        private static FacebookResult GraphError(string message)
        {
            var body = new Dictionary<string, object> {{"error", new Dictionary<string, object> {{"message", message}}}};
            return new FacebookResult {Error = message, RawResult = JsonConvert.SerializeObject(body)};
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in query.Split(new[] {'&'}, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                result[eq >= 0 ? pair.Substring(0, eq) : pair] = eq >= 0 ? Uri.UnescapeDataString(pair.Substring(eq + 1)) : string.Empty;
            }

            return result;
        }

        private static int ParseSize(Dictionary<string, string> parameters, string key)
        {
            string text;
            int value;
            return parameters.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value > 0 ? value : 50;
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>Like the SDK, calls other than Init need FB.Init to have been called.</summary>
        internal static void RequireInit()
        {
            if (!_initCalled)
            {
                throw new NullReferenceException("Facebook object is not yet loaded.  Did you call FB.Init()?");
            }
        }

        /// <summary>A reset is a new start of the app: the SDK is not initialised, the login is kept.</summary>
        private static void OnResetting()
        {
            _initCalled = false;
            _initialized = false;
            NextLoginCancelled = false;
            NextLoginError = null;
        }

        /// <summary>FB.Mobile: the calls only the mobile SDK has.</summary>
        public static class Mobile
        {
            /// <summary>App Invites are not available: the result, on the next frame, says so.</summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
            {
                RequireInit();
                EngineLoop.Later(() =>
                {
                    const string message = "App Invites are not available.";
                    var body = new Dictionary<string, object> {{"error", message}, {"app_link_url", appLinkUrl != null ? appLinkUrl.ToString() : null}};
                    var result = new FacebookResult {Error = message, RawResult = JsonConvert.SerializeObject(body)};
                    if (callback != null)
                    {
                        callback(result);
                    }
                });
            }
        }
    }
}
