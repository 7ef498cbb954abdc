using UnityEngine;

namespace Cloud
{
    /// <summary>
    /// The metadata of the player's Nakama account: the app and device that last wrote it and the
    /// linked Facebook id, which friends' lists read.
    /// </summary>
    [System.Serializable]
    public class CloudUserMetadata
    {
        public string Version;
        public string DeviceModel;
        public string OsName;
        public string FacebookId;

        /// <summary>
        /// Describes this device and app version.
        /// </summary>
        public CloudUserMetadata(string facebookId)
        {
            Version = Application.version;
            DeviceModel = SystemInfo.deviceModel;
            OsName = SystemInfo.operatingSystem;
            FacebookId = facebookId;
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        /// <summary>
        /// An account without metadata (null, "" or "{}") gives empty fields rather than null, so
        /// a missing Facebook id equals the empty one kept in prefs.
        /// </summary>
        public static CloudUserMetadata FromJson(string json)
        {
            var metadata = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<CloudUserMetadata>(json);
            if (metadata == null)
            {
                metadata = new CloudUserMetadata(string.Empty)
                {
                    Version = string.Empty,
                    DeviceModel = string.Empty,
                    OsName = string.Empty
                };
            }

            metadata.Version = metadata.Version ?? string.Empty;
            metadata.DeviceModel = metadata.DeviceModel ?? string.Empty;
            metadata.OsName = metadata.OsName ?? string.Empty;
            metadata.FacebookId = metadata.FacebookId ?? string.Empty;
            return metadata;
        }
    }
}
