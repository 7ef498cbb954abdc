// Stand-in for UnityEngine.PlayerPrefs: kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Key-value preferences in persistentDataPath/PlayerPrefs.json, written at the end of each frame
    /// that changed them, on Save, and when the world is reset.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string _path;
        private static bool _dirty;

        /// <summary>A string is read back as a string, even one that looks like a date.</summary>
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings {DateParseHandling = DateParseHandling.None};

        static PlayerPrefs()
        {
            EngineLoop.EndOfFrame += Flush;
            EngineLoop.Resetting += () =>
            {
                Flush();
                _values = null;
            };
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return Store().TryGetValue(key, out v) && v is long l ? (int) l : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, (long) value);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v;
            return Store().TryGetValue(key, out v) && v is double d ? (float) d : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, (double) value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Store().TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static void DeleteKey(string key)
        {
            if (Store().Remove(key))
            {
                _dirty = true;
            }
        }

        public static void DeleteAll()
        {
            Store().Clear();
            _dirty = true;
        }

        public static void Save()
        {
            _dirty = true;
            Flush();
        }

        private static void Set(string key, object value)
        {
            Store()[key] = value;
            _dirty = true;
        }

        private static Dictionary<string, object> Store()
        {
            // Unity keeps preferences in a platform store, such as the Windows registry, and not
            // in a JSON file under persistentDataPath.
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (_values == null || path != _path)
            {
                Flush();
                _path = path;
                _values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path), ReadSettings) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
            }

            return _values;
        }

        private static void Flush()
        {
            if (!_dirty || _values == null || _path == null)
            {
                return;
            }

            _dirty = false;
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }
    }
}
