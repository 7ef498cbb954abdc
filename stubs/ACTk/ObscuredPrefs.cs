// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs: kept through PlayerPrefs under prefixed keys,
// values as invariant-culture strings, so they persist in the PlayerPrefs file and stay apart
// from the plain PlayerPrefs keys.
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Protected preferences. Each key is stored as the PlayerPrefs string "ObscuredPrefs:" + key;
    /// a missing or unreadable value gives the default.
    /// </summary>
    public static class ObscuredPrefs
    {
        private const string KeyPrefix = "ObscuredPrefs:";

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float value;
            return float.TryParse(Read(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Write(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static double GetDouble(string key, double defaultValue)
        {
            double value;
            return double.TryParse(Read(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void SetDouble(string key, double value)
        {
            Write(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static bool GetBool(string key)
        {
            return GetBool(key, false);
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(Read(key), out value) ? value : defaultValue;
        }

        public static void SetBool(string key, bool value)
        {
            Write(key, value ? bool.TrueString : bool.FalseString);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            string value = Read(key);
            return value ?? defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Write(key, value ?? string.Empty);
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(KeyPrefix + key);
        }

        /// <summary>Writes the preferences file now.</summary>
        public static void Save()
        {
            PlayerPrefs.Save();
        }

        /// <summary>The stored text of a key, or null when it is not set.</summary>
        private static string Read(string key)
        {
            return PlayerPrefs.GetString(KeyPrefix + key, null);
        }

        private static void Write(string key, string value)
        {
            PlayerPrefs.SetString(KeyPrefix + key, value);
        }
    }
}
