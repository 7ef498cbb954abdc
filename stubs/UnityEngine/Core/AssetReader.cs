// Stand-in for Unity's asset loading: the game's data (ScriptableObjects and prefabs) kept as one
// JSON file per asset. A ScriptableObject file is {"type": "<class>", "fields": {...}}; a prefab
// file is {"type": "GameObject", "name": ..., "components": [{"type": ..., "fields": {...}}],
// "children": [...]}; a field that refers to another asset names it by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Reads assets from a folder of JSON files (a bundle's folder or Resources) and resolves the
    /// references between them.
    /// </summary>
    internal static class AssetReader
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        [ThreadStatic]
        private static Stack<KeyValuePair<AssetFolder, GameObject>> _context;

        /// <summary>
        /// Finds a type by full name, or by its short name when that is unique.
        /// </summary>
        internal static Type FindType(string name)
        {
            lock (_types)
            {
                Type t;
                if (_types.TryGetValue(name, out t))
                {
                    return t;
                }

                var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).ToList();
                t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x));
                if (t == null && name == "GameObject")
                {
                    t = typeof(GameObject);
                }

                _types[name] = t;
                return t;
            }
        }

        /// <summary>
        /// Builds an asset from its JSON: a prefab (outside the live world) or a ScriptableObject.
        /// </summary>
        internal static Object Read(string text, string assetName, AssetFolder folder, Action<Object> register)
        {
            var json = JObject.Parse(text);
            string typeName = (string) json["type"] ?? "GameObject";
            if (typeName == "GameObject")
            {
                return ReadPrefab(json, assetName, folder, register);
            }

            Type type = FindType(typeName);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                throw new InvalidDataException("Unknown asset type '" + typeName + "' in " + assetName);
            }

            var so = ScriptableObject.CreateInstance(type);
            so.name = (string) json["name"] ?? Path.GetFileName(assetName);
            register(so);
            Push(folder, null);
            try
            {
                JsonUtility.Populate(json["fields"] as JObject ?? new JObject(), so, JsonUtility.Serializer());
                Serialization.FillIn(so);
            }
            finally
            {
                _context.Pop();
            }

            return so;
        }

        private static GameObject ReadPrefab(JObject json, string assetName, AssetFolder folder, Action<Object> register)
        {
            EngineLoop.BuildingAsset++;
            EngineLoop.DeferFillIn++;
            var pending = new List<KeyValuePair<Component, JObject>>();
            GameObject root;
            try
            {
                root = BuildObject(json, null, pending);
                if (json["name"] == null)
                {
                    root.name = Path.GetFileName(assetName);
                }

                register(root);
                Push(folder, root);
                try
                {
                    var serializer = JsonUtility.Serializer();
                    foreach (var pair in pending)
                    {
                        JsonUtility.Populate(pair.Value, pair.Key, serializer);
                        SetStandInProperties(pair.Value, pair.Key, serializer);
                    }

                    EngineLoop.DeferFillIn--;
                    foreach (var pair in pending)
                    {
                        Serialization.FillIn(pair.Key);
                    }

                    EngineLoop.DeferFillIn++;
                }
                finally
                {
                    _context.Pop();
                }
            }
            finally
            {
                EngineLoop.BuildingAsset--;
                EngineLoop.DeferFillIn--;
            }

            return root;
        }

        private static GameObject BuildObject(JObject json, Transform parent, List<KeyValuePair<Component, JObject>> pending)
        {
            var components = json["components"] as JArray ?? new JArray();
            bool rect = json["rect"] != null || components.Any(c => (string) c["type"] == "UnityEngine.RectTransform" || (string) c["type"] == "RectTransform");
            var go = rect ? new GameObject((string) json["name"] ?? "GameObject", typeof(RectTransform)) : new GameObject((string) json["name"] ?? "GameObject");
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }

            if (json["tag"] != null)
            {
                go.tag = (string) json["tag"];
            }

            if (json["active"] != null && !(bool) json["active"])
            {
                go.SetActive(false);
            }

            ReadTransform(json, go.transform);
            foreach (JObject c in components)
            {
                string typeName = (string) c["type"];
                if (typeName == "UnityEngine.RectTransform" || typeName == "RectTransform")
                {
                    continue;
                }

                Type type = FindType(typeName);
                if (type == null)
                {
                    // Unity keeps a component whose script cannot be found as a missing-script
                    // slot and still loads the prefab. This stub instead stops the whole load with
                    // an exception.
                    throw new InvalidDataException("Unknown component type '" + typeName + "'");
                }

                var component = go.FindComponent(type) != null && type.IsDefined(typeof(DisallowMultipleComponent), true)
                    ? go.FindComponent(type)
                    : go.AddComponent(type);
                if (c["enabled"] != null && component is Behaviour b)
                {
                    b.enabled = (bool) c["enabled"];
                }

                pending.Add(new KeyValuePair<Component, JObject>(component, c["fields"] as JObject ?? new JObject()));
            }

            foreach (JObject child in json["children"] as JArray ?? new JArray())
            {
                BuildObject(child, go.transform, pending);
            }

            return go;
        }

        /// <summary>
        /// A stand-in component keeps some of Unity's serialized state behind properties (a
        /// sprite, a collider's size): a key naming a settable public property sets it.
        /// </summary>
        private static void SetStandInProperties(JObject json, Component component, JsonSerializer serializer)
        {
            var type = component.GetType();
            if (type.Assembly != typeof(AssetReader).Assembly)
            {
                return;
            }

            foreach (var pair in json)
            {
                var property = type.GetProperty(pair.Key, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (property != null && property.CanWrite && type.GetField(pair.Key) == null)
                {
                    property.SetValue(component, pair.Value.Type == JTokenType.Null ? null : pair.Value.ToObject(property.PropertyType, serializer));
                }
            }
        }

        private static void ReadTransform(JObject json, Transform t)
        {
            if (json["position"] != null)
            {
                t.localPosition = json["position"].ToObject<Vector3>(JsonUtility.Serializer());
            }

            if (json["rotation"] != null)
            {
                t.localRotation = Quaternion.Euler(json["rotation"].ToObject<Vector3>(JsonUtility.Serializer()));
            }

            if (json["scale"] != null)
            {
                t.localScale = json["scale"].ToObject<Vector3>(JsonUtility.Serializer());
            }

            var rt = t as RectTransform;
            var r = json["rect"] as JObject;
            if (rt == null || r == null)
            {
                return;
            }

            if (r["anchorMin"] != null)
            {
                rt.anchorMin = r["anchorMin"].ToObject<Vector2>(JsonUtility.Serializer());
            }

            if (r["anchorMax"] != null)
            {
                rt.anchorMax = r["anchorMax"].ToObject<Vector2>(JsonUtility.Serializer());
            }

            if (r["pivot"] != null)
            {
                rt.pivot = r["pivot"].ToObject<Vector2>(JsonUtility.Serializer());
            }

            if (r["sizeDelta"] != null)
            {
                rt.sizeDelta = r["sizeDelta"].ToObject<Vector2>(JsonUtility.Serializer());
            }

            if (r["anchoredPosition"] != null)
            {
                rt.anchoredPosition = r["anchoredPosition"].ToObject<Vector2>(JsonUtility.Serializer());
            }
        }

        /// <summary>
        /// A reference in data: {"$ref": "path"} loads another asset; {"$child": "a/b"} names a part
        /// of the prefab being read ("" is its root), with "$type" the component of that type on it
        /// (as a button's call names its target); a string is a path for prefab and
        /// ScriptableObject fields, else the name of a blank placeholder or a named object.
        /// </summary>
        internal static Object ResolveReference(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            if (token.Type == JTokenType.String)
            {
                string s = (string) token;
                if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
                {
                    return Load(s, type);
                }

                var named = type.IsAbstract ? new Object() : (Object) Serialization.CreateInstance(type);
                named.name = s;
                return named;
            }

            var obj = token as JObject;
            if (obj == null)
            {
                return null;
            }

            if (obj["$ref"] != null)
            {
                return Load((string) obj["$ref"], type);
            }

            if (obj["$child"] != null && _context != null && _context.Count > 0 && _context.Peek().Value != null)
            {
                var root = _context.Peek().Value;
                string path = (string) obj["$child"];
                var t = string.IsNullOrEmpty(path) ? root.transform : root.transform.Find(path);
                return t == null ? null : Pick(t.gameObject, obj["$type"] != null ? FindType((string) obj["$type"]) : type);
            }

            return null;
        }

        /// <summary>
        /// The part of a GameObject that a field of this type refers to.
        /// </summary>
        internal static Object Pick(GameObject go, Type type)
        {
            if (go == null)
            {
                return null;
            }

            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return go;
            }

            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                return go.FindComponent(type) ?? go.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType);
            }

            return null;
        }

        private static Object Load(string path, Type type)
        {
            var folder = _context != null && _context.Count > 0 ? _context.Peek().Key : null;
            Object asset = folder?.Load(path, type);
            if (asset == null)
            {
                // A path not found in the folder being read is tried in every other open folder,
                // in the order they were opened, and the first hit wins. In Unity, a reference
                // names one specific asset instead.
                foreach (var other in AssetFolder.All().Where(f => f != folder))
                {
                    asset = other.Load(path, type);
                    if (asset != null)
                    {
                        break;
                    }
                }
            }

            if (asset is GameObject go && type != typeof(GameObject))
            {
                return Pick(go, type);
            }

            return asset;
        }

        private static void Push(AssetFolder folder, GameObject root)
        {
            if (_context == null)
            {
                _context = new Stack<KeyValuePair<AssetFolder, GameObject>>();
            }

            _context.Push(new KeyValuePair<AssetFolder, GameObject>(folder, root));
        }

        private static IEnumerable<Type> SafeTypes(System.Reflection.Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>
    /// A folder of assets (a bundle or Resources): finds files by path, by name or by type, and
    /// keeps each asset once so that references meet the same object.
    /// </summary>
    internal sealed class AssetFolder
    {
        private static readonly List<AssetFolder> _folders = new List<AssetFolder>();
        private readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _typeIndex;
        internal readonly string Root;

        internal AssetFolder(string root)
        {
            Root = root;
        }

        internal static IEnumerable<AssetFolder> All()
        {
            return _folders.ToList();
        }

        internal static void Open(AssetFolder folder)
        {
            _folders.Add(folder);
        }

        internal static void Close(AssetFolder folder)
        {
            _folders.Remove(folder);
        }

        internal static void CloseAll()
        {
            _folders.Clear();
        }

        /// <summary>
        /// The file for an asset name: "Store/ActionsCost", "/BuidingParams" or
        /// "Assets/Prefabs/UI/RatePopup.prefab" (extension and case ignored); else the one file with
        /// that name anywhere in the folder.
        /// </summary>
        internal string FindFile(string name)
        {
            string clean = name.Replace('\\', '/').Trim('/');
            string ext = Path.GetExtension(clean);
            if (ext.Length > 0 && ext.Length <= 7)
            {
                clean = clean.Substring(0, clean.Length - ext.Length);
            }

            foreach (var candidate in new[] {".json", ".txt", ".bytes"})
            {
                string path = Path.Combine(Root, clean + candidate);
                if (File.Exists(path))
                {
                    return path;
                }
            }

            if (!Directory.Exists(Root))
            {
                return null;
            }

            string baseName = Path.GetFileName(clean);
            var matches = Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), baseName, StringComparison.OrdinalIgnoreCase)).ToList();
            // A bare name also matches a file in any subfolder when exactly one file has that
            // name. Resources.Load, by contrast, needs the path under Resources and returns null
            // otherwise.
            return matches.Count == 1 ? matches[0] : null;
        }

        internal Object Load(string name, Type type)
        {
            string file = FindFile(name);
            if (file == null)
            {
                return null;
            }

            string key = Path.GetRelativePath(Root, file);
            if (type == typeof(TextAsset))
            {
                // A TextAsset is read from disk anew and is not cached, so each load gives a fresh
                // object. Unity's loaders hand back the asset instance that is already loaded.
                return new TextAsset(File.ReadAllText(file)) {name = Path.GetFileNameWithoutExtension(file)};
            }

            Object asset;
            if (!_cache.TryGetValue(key, out asset))
            {
                string assetName = Path.ChangeExtension(key, null).Replace('\\', '/');
                asset = AssetReader.Read(File.ReadAllText(file), assetName, this, a => _cache[key] = a);
            }

            return asset;
        }

        internal IEnumerable<string> AssetNames()
        {
            return Directory.Exists(Root)
                ? Directory.EnumerateFiles(Root, "*.json", SearchOption.AllDirectories).Select(f => Path.ChangeExtension(Path.GetRelativePath(Root, f), null).Replace('\\', '/'))
                : Enumerable.Empty<string>();
        }

        /// <summary>
        /// The assets of a type (or a subtype), by the "type" each file names.
        /// </summary>
        internal IEnumerable<string> NamesOfType(Type type)
        {
            if (_typeIndex == null)
            {
                _typeIndex = new Dictionary<string, string>();
                foreach (var name in AssetNames())
                {
                    try
                    {
                        var json = JObject.Parse(File.ReadAllText(Path.Combine(Root, name + ".json")));
                        _typeIndex[name] = (string) json["type"] ?? "GameObject";
                    }
                    catch (JsonException)
                    {
                    }
                }
            }

            return _typeIndex.Where(p => AssetReader.FindType(p.Value) is Type t && type.IsAssignableFrom(t)).Select(p => p.Key);
        }

        internal static ScriptableObject UniqueAsset(Type type)
        {
            var found = All().SelectMany(f => f.NamesOfType(type).Select(n => new KeyValuePair<AssetFolder, string>(f, n))).ToList();
            return found.Count == 1 ? found[0].Key.Load(found[0].Value, type) as ScriptableObject : null;
        }
    }
}
