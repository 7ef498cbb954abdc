using UnityEngine;

namespace Cloud
{
    /// <summary>
    /// What a leaderboard record carries besides the score: the name and avatar shown in its row.
    /// </summary>
    [System.Serializable]
    public class CloudLeaderboardMetadata
    {
        public string DisplayName;
        public string Avatar;

        public CloudLeaderboardMetadata(string displayName, string avatar)
        {
            DisplayName = displayName;
            Avatar = avatar;
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// A record without metadata (null, "" or "{}") gives empty fields rather than null.
        /// </summary>
        public static CloudLeaderboardMetadata FromJson(string json)
        {
            var metadata = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<CloudLeaderboardMetadata>(json);
            if (metadata == null)
            {
                return new CloudLeaderboardMetadata(string.Empty, string.Empty);
            }

            metadata.DisplayName = metadata.DisplayName ?? string.Empty;
            metadata.Avatar = metadata.Avatar ?? string.Empty;
            return metadata;
        }
    }
}
