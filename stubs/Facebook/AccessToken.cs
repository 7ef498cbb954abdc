// Stand-in for the Facebook SDK for Unity (7.x), Facebook.Unity.AccessToken: the token of the local
// stand-in user. The token string is the user's id, which the Nakama stand-in takes as the
// Facebook id.
namespace Facebook.Unity
{
    /// <summary>The access token of the logged-in user.</summary>
    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        /// <summary>The token of the login kept by the SDK, or null when nobody is logged in.</summary>
        public static AccessToken CurrentAccessToken
        {
            get { return FB.CurrentToken; }
        }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }
}
