// Stand-in for UnityEngine.AssetBundle and Resources: a bundle is a folder in StreamingAssets holding
// one JSON file per asset; Resources is the output's Resources folder in the same form (a TextAsset
// is a plain text file).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Loads bundle assets and Resources from folders on disk, and each returned request is already
    /// complete.
    /// </summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>
    /// A loaded bundle. Loading a bundle that is not there gives a null assetBundle, as Unity does.
    /// </summary>
    public class AssetBundle : Object
    {
        internal AssetFolder Folder;

        static AssetBundle()
        {
            EngineLoop.Resetting += AssetFolder.CloseAll;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            if (Directory.Exists(path))
            {
                var bundle = new AssetBundle {name = Path.GetFileName(path), Folder = new AssetFolder(path)};
                AssetFolder.Open(bundle.Folder);
                request.assetBundle = bundle;
            }
            else
            {
                Debug.LogError("Unable to open archive file: " + path);
            }

            // The request is done on return, unlike Unity, which loads the bundle in the
            // background over later frames.
            request.Complete();
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T) LoadAsset(name, typeof(T));
        }

        public Object LoadAsset(string name, Type type)
        {
            Object asset = Folder.Load(name, type);
            return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? AssetReader.Pick(go, type) : asset;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest {asset = LoadAsset<T>(name)};
            request.Complete();
            return request;
        }

        public string[] GetAllAssetNames()
        {
            return Folder.AssetNames().ToArray();
        }

        public bool Contains(string name)
        {
            return Folder.FindFile(name) != null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // unloadAllLoadedObjects is ignored, unlike Unity, where true also destroys assets
            // loaded from the bundle.
            AssetFolder.Close(Folder);
        }
    }

    /// <summary>
    /// Assets in the output's Resources folder.
    /// </summary>
    public static class Resources
    {
        private static AssetFolder _folder;

        static Resources()
        {
            EngineLoop.Resetting += () => _folder = null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T) Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (_folder == null || _folder.Root != root)
            {
                _folder = new AssetFolder(root);
            }

            Object asset = _folder.Load(path, type);
            return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? AssetReader.Pick(go, type) : asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here, unlike Unity.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
