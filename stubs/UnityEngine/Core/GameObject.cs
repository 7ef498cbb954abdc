// Stand-in for UnityEngine.GameObject: components, activation, tags, the Find helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// A node of the live world (or of a prefab asset) holding a Transform and other components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal bool KeepOnLoad;
        internal bool IsAsset;
        internal bool IsBlank;
        internal string SceneName;
        private bool _activeSelf = true;
        private string _tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            IsAsset = EngineLoop.BuildingAsset > 0;
            SceneName = SceneManager.GetActiveScene().name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) || components.Any(NeedsRectTransform);
            var tr = rect ? new RectTransform() : new Transform();
            tr.Attach(this);
            ComponentList.Add(tr);
            if (!IsAsset)
            {
                EngineLoop.Register(this);
            }

            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform
        {
            get { return (Transform) ComponentList[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject._activeSelf)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public string tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public int layer { get; set; }

        public Scene scene
        {
            get { return new Scene(KeepOnLoad ? "DontDestroyOnLoad" : SceneName); }
        }

        public bool CompareTag(string tag)
        {
            return _tag == tag;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool isActive = activeInHierarchy;
            if (IsAsset || wasActive == isActive)
            {
                return;
            }

            if (isActive)
            {
                EngineLoop.Activate(this);
            }
            else
            {
                EngineLoop.Deactivate(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T) AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(RectTransform).IsAssignableFrom(componentType))
            {
                return EnsureRectTransform();
            }

            if (NeedsRectTransform(componentType))
            {
                EnsureRectTransform();
            }

            foreach (var required in RequiredTypes(componentType))
            {
                if (FindComponent(required) == null && !required.IsAbstract)
                {
                    AddComponent(required);
                }
            }

            var component = (Component) Activator.CreateInstance(componentType, true);
            component.Attach(this);
            ComponentList.Add(component);
            if (EngineLoop.DeferFillIn == 0)
            {
                // A script's fields are filled just before it wakes, so that whoever adds it to an
                // inactive object can wire them first, as a scene does.
                if (component is MonoBehaviour mb)
                {
                    mb.NeedsFillIn = true;
                }
                else
                {
                    Serialization.FillIn(component);
                }
            }

            if (!IsAsset && activeInHierarchy)
            {
                EngineLoop.Wake(component);
            }

            return component;
        }

        public T GetComponent<T>()
        {
            return (T) (object) GetComponent(typeof(T));
        }

        /// <summary>
        /// The first component of the type. A blank that the fill-in made stands for a wired part
        /// of a scene whose make-up is unknown: asked for a component it lacks, it gets one.
        /// </summary>
        public Component GetComponent(Type type)
        {
            var found = FindComponent(type);
            if (found == null && IsBlank && !IsAsset && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform))
            {
                found = AddComponent(type);
                // The part is wired with its own parts in place, whether or not it is awake yet.
                if (found is MonoBehaviour mb && mb.NeedsFillIn)
                {
                    mb.NeedsFillIn = false;
                    Serialization.FillIn(mb);
                }
            }

            return found;
        }

        internal Component FindComponent(Type type)
        {
            foreach (var c in ComponentList)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }

            return null;
        }

        public T[] GetComponents<T>()
        {
            return ComponentList.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            // A blank's children are unknown as well: it hands out the part itself.
            if (found == null && IsBlank && (includeInactive || activeInHierarchy))
            {
                found = GetComponent<T>();
            }

            return found;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }

            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    list.AddRange(t.gameObject.GetComponents<T>());
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// The first active live object with this name; a path "a/b" names a child under a root.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split(new[] {'/'}, 2);
                foreach (var root in EngineLoop.LiveObjects().Where(o => o.transform.parent == null && o.name == parts[0]))
                {
                    var child = root.transform.Find(parts[1]);
                    if (child != null && child.gameObject.activeInHierarchy)
                    {
                        return child.gameObject;
                    }
                }

                return null;
            }

            return EngineLoop.LiveObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not in the project's tag list just finds nothing in this stub, while
            // Unity throws a UnityException for an undefined tag.
            return EngineLoop.LiveObjects().FirstOrDefault(o => o._tag == tag && o.activeInHierarchy);
        }

        internal void RemoveComponent(Component component)
        {
            ComponentList.Remove(component);
        }

        private static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }

            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform)
            {
                Collect(child.gameObject, list, includeInactive);
            }
        }

        private RectTransform EnsureRectTransform()
        {
            if (transform is RectTransform rt)
            {
                return rt;
            }

            var old = transform;
            var rect = new RectTransform();
            rect.Attach(this);
            rect.TakeOver(old);
            ComponentList[0] = rect;
            return rect;
        }

        private static bool NeedsRectTransform(Type type)
        {
            return RequiredTypes(type).Any(t => typeof(RectTransform).IsAssignableFrom(t));
        }

        private static IEnumerable<Type> RequiredTypes(Type type)
        {
            foreach (RequireComponent attr in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] {attr.m_Type0, attr.m_Type1, attr.m_Type2})
                {
                    if (t != null)
                    {
                        yield return t;
                    }
                }
            }
        }
    }
}
