// Stand-in for the Facebook SDK for Unity (7.x) result types (IResult, ILoginResult, IGraphResult,
// IAppInviteResult): the results the sign-in stand-in hands to the game's callbacks.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>What every SDK result carries.</summary>
    public interface IResult
    {
        /// <summary>The error message, or null when the call worked.</summary>
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    /// <summary>The result of a login.</summary>
    public interface ILoginResult : IResult
    {
    }

    /// <summary>The result of a Graph API call; a picture comes as a texture.</summary>
    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    /// <summary>The result of an app invite.</summary>
    public interface IAppInviteResult : IResult
    {
    }

    /// <summary>One result type for all the stand-in's answers.</summary>
    internal sealed class FacebookResult : ILoginResult, IGraphResult, IAppInviteResult
    {
        public string Error { get; set; }

        public IDictionary<string, object> ResultDictionary { get; set; }

        public string RawResult { get; set; } = string.Empty;

        public bool Cancelled { get; set; }

        public Texture2D Texture { get; set; }
    }
}
