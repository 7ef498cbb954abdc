using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Utils
{
    /// <summary>
    /// Game data and sprites from the bundles that VariantLoader loads: ScriptableObjects from the
    /// gamedata bundle, sprites from the sprite bundle of the chosen quality. Both are read through
    /// here only, and every asset is kept once it has been loaded.
    /// </summary>
    public class ResourceLoader : PersistentSingleton<ResourceLoader>
    {
        private const string FlagsFolder = "flags";
        private const string AvatarsFolder = "avatars";
        private const string LockedAvatarSuffix = "_locked";

        /// <summary>
        /// Keyed by the path without surrounding slashes, case ignored, so "/BuidingParams" and
        /// "BuidingParams" meet the same asset.
        /// </summary>
        private static readonly Dictionary<string, Object> _data = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Missing sprites are kept as null too, so a missing icon is looked for only once.
        /// </summary>
        private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

        private static AssetBundle _dataBundle;
        private static AssetBundle _spriteBundle;

        private static AssetBundle GamedataBundle
        {
            get
            {
                var loader = PersistentSingleton<VariantLoader>.Instance;
                var bundle = loader != null ? loader.GamedataBundle : null;
                // A bundle loaded again (another variant, a restarted world) holds new objects, so
                // what was kept from the old one is dropped.
                if (!ReferenceEquals(bundle, _dataBundle))
                {
                    _data.Clear();
                    _dataBundle = bundle;
                }

                return bundle;
            }
        }

        private static AssetBundle SpriteBundle
        {
            get
            {
                var loader = PersistentSingleton<VariantLoader>.Instance;
                var bundle = loader != null ? loader.SpriteBundle : null;
                if (!ReferenceEquals(bundle, _spriteBundle))
                {
                    _sprites.Clear();
                    _spriteBundle = bundle;
                }

                return bundle;
            }
        }

        /// <summary>
        /// The data asset at a path of the gamedata bundle ("LocationsList", "Store/ActionsCost"),
        /// or null, with an error, when it is missing or of another type.
        /// </summary>
        public static T GetData<T>(string path) where T : Object
        {
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError("GetData: empty path");
                return null;
            }

            var bundle = GamedataBundle;
            if (bundle == null)
            {
                Debug.LogErrorFormat("Can't load {0}: gamedata bundle is not loaded", path);
                return null;
            }

            string key = Key(path);
            Object asset;
            if (!_data.TryGetValue(key, out asset) || asset == null)
            {
                asset = bundle.LoadAsset(path, typeof(T));
                if (asset == null)
                {
                    Debug.LogErrorFormat("Can't find data {0}", path);
                    return null;
                }

                _data[key] = asset;
            }

            var data = asset as T;
            if (data == null)
            {
                Debug.LogErrorFormat("Data {0} is {1}, not {2}", path, asset.GetType().Name, typeof(T).Name);
            }

            return data;
        }

        /// <summary>
        /// A sprite of an atlas ("ui", "coins-small"); null when the bundle has no such sprite.
        /// </summary>
        public static Sprite GetSprite(string atlas, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return LoadSprite(string.IsNullOrEmpty(atlas) ? name : atlas + "/" + name);
        }

        /// <summary>
        /// The flag of a country or language code ("RU", "INT"); null when there is none, and the
        /// callers then show their default flag.
        /// </summary>
        public static Sprite GetFlag(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            return LoadSprite(FlagsFolder + "/" + code);
        }

        /// <summary>
        /// An avatar by its system name, or its locked look; null when there is none.
        /// </summary>
        public static Sprite GetAvatar(string name, bool locked = false)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return LoadSprite(AvatarsFolder + "/" + name + (locked ? LockedAvatarSuffix : string.Empty));
        }

        /// <summary>
        /// Loads every asset of the gamedata bundle, so later GetData calls find them at once. An
        /// asset that can't be read is logged and skipped.
        /// </summary>
        public void PrecacheAll()
        {
            var bundle = GamedataBundle;
            if (bundle == null)
            {
                Debug.LogError("Can't precache: gamedata bundle is not loaded");
                return;
            }

            foreach (var name in bundle.GetAllAssetNames())
            {
                string key = Key(name);
                Object cached;
                if (_data.TryGetValue(key, out cached) && cached != null)
                {
                    continue;
                }

                try
                {
                    var asset = bundle.LoadAsset(name, typeof(Object));
                    if (asset != null)
                    {
                        _data[key] = asset;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Can't precache {0}: {1}", name, e.Message);
                }
            }
        }

        private static Sprite LoadSprite(string path)
        {
            var bundle = SpriteBundle;
            if (bundle == null)
            {
                return null;
            }

            Sprite sprite;
            if (_sprites.TryGetValue(path, out sprite))
            {
                return sprite;
            }

            sprite = bundle.LoadAsset(path, typeof(Sprite)) as Sprite;
            _sprites[path] = sprite;
            return sprite;
        }

        private static string Key(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }
    }
}
