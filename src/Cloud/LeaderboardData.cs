/*
 * Turns a Nakama leaderboard record into display data, reading name and avatar from its JSON
 * metadata.
 */
using Nakama;

namespace Cloud
{
    public class LeaderboardData
    {
        public readonly string UserId;
        public long Place;
        public readonly string DisplayName;
        public float Score;
        public readonly string Country;
        public readonly string Avatar;
        public readonly bool IsPrestige;

        public LeaderboardData(INLeaderboardRecord data, bool isPrestige)
        {
            var metadata = CloudLeaderboardMetadata.FromJson(data.Metadata);
            UserId = data.OwnerId;
            // Rank is zero-based; adding one gives the shown place, so rank 0 becomes place 1.
            Place = data.Rank + 1;
            // Prestige scores are stored in hundredths: 1234 becomes 12.34, while other scores
            // keep their value.
            Score = isPrestige ? data.Score / 100f : data.Score;
            Country = data.Location;
            DisplayName = metadata.DisplayName;
            Avatar = metadata.Avatar;
            IsPrestige = isPrestige;
        }
    }

}
