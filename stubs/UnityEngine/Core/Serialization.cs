// Stand-in for Unity's serialization rules: which fields are serialized, the JSON contract that
// JsonUtility and the asset files use, and the fill-in of what a scene or prefab would have wired.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Unity's field rules: public or [SerializeField] instance fields, not [NonSerialized], of a
    /// type Unity can serialize; properties never.
    /// </summary>
    internal static class Serialization
    {
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>How deep the fill-in goes through blanks that hold blanks.</summary>
        private const int MaxFillDepth = 4;

        [ThreadStatic]
        private static int _fillDepth;

        /// <summary>
        /// Finds a data asset for a ScriptableObject field left empty: the one asset of that type
        /// in the loaded bundles, if there is exactly one.
        /// </summary>
        internal static Func<Type, ScriptableObject> UniqueAsset = AssetFolder.UniqueAsset;

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (_fields)
            {
                FieldInfo[] result;
                if (_fields.TryGetValue(type, out result))
                {
                    return result;
                }

                var list = new List<FieldInfo>();
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject)
                                   && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }

                foreach (var t in chain)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly &&
                            !f.IsDefined(typeof(CompilerGeneratedAttribute), false) && IsSerializableType(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }

                result = list.ToArray();
                _fields[type] = result;
                return result;
            }
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive)
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }

            if (t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }

            Type element = ElementType(t);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializableType(element);
            }

            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }

            if (t.IsValueType && t.Namespace == "UnityEngine")
            {
                return true;
            }

            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
        }

        /// <summary>
        /// The element type of an array or List, else null.
        /// </summary>
        internal static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : typeof(void);
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return t.GetGenericArguments()[0];
            }

            return null;
        }

        internal static object CreateInstance(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static object EmptyCollection(Type t)
        {
            return t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t);
        }

        /// <summary>
        /// Gives each serialized field still null a blank of its type, as a scene or prefab would
        /// have wired it: a component gets a new child object holding that component, a GameObject
        /// a new child, art a blank placeholder, a collection an empty one, a [Serializable] class
        /// a new instance, a string "".
        /// </summary>
        internal static void FillIn(object target)
        {
            if (_fillDepth >= MaxFillDepth)
            {
                return;
            }

            _fillDepth++;
            try
            {
                var owner = target as Component;
                foreach (var f in SerializedFields(target.GetType()))
                {
                    if (f.GetValue(target) is object current && !(current is Object o && o == null))
                    {
                        continue;
                    }

                    object blank = Blank(f.FieldType, owner, f.Name);
                    if (blank != null)
                    {
                        f.SetValue(target, blank);
                    }
                }
            }
            finally
            {
                _fillDepth--;
            }
        }

        private static object Blank(Type t, Component owner, string fieldName)
        {
            if (t == typeof(string))
            {
                return string.Empty;
            }

            if (ElementType(t) != null)
            {
                return EmptyCollection(t);
            }

            if (typeof(Object).IsAssignableFrom(t))
            {
                return BlankObject(t, owner, fieldName);
            }

            if (!t.IsValueType && IsSerializableType(t))
            {
                object instance = CreateInstance(t);
                FillIn(instance);
                return instance;
            }

            return null;
        }

        private static Object BlankObject(Type t, Component owner, string fieldName)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                return UniqueAsset?.Invoke(t);
            }

            if (t.IsAbstract || t == typeof(Object))
            {
                return null;
            }

            if (t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(Texture) || t == typeof(AudioClip) || t == typeof(Material))
            {
                var asset = (Object) CreateInstance(t);
                asset.name = fieldName;
                return asset;
            }

            if (owner == null || owner.gameObject == null || (!typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject)))
            {
                return null;
            }

            if (typeof(Component).IsAssignableFrom(t) && !typeof(Transform).IsAssignableFrom(t) && owner.GetType().GetCustomAttributes(typeof(RequireComponent), true)
                    .Cast<RequireComponent>().Any(r => r.m_Type0 == t || r.m_Type1 == t || r.m_Type2 == t))
            {
                // A component the owner requires sits beside it, and that is the one it refers to.
                return owner.gameObject.FindComponent(t);
            }

            if (IsSingleton(t))
            {
                // A scene holds one of these and the field points at it; no second copy is made.
                return Object.FindObjectOfType(t);
            }

            bool rect = owner.transform is RectTransform || t == typeof(RectTransform);
            var child = rect ? new GameObject(fieldName, typeof(RectTransform)) : new GameObject(fieldName);
            child.transform.SetParent(owner.transform, false);
            child.IsBlank = true;
            if (t == typeof(GameObject))
            {
                return child;
            }

            if (typeof(Transform).IsAssignableFrom(t))
            {
                return child.transform;
            }

            var blank = child.FindComponent(t) ?? child.AddComponent(t);
            if (blank is MonoBehaviour script && script.NeedsFillIn)
            {
                // A blank stands for a wired part of the scene, with its own parts in place.
                script.NeedsFillIn = false;
                FillIn(script);
            }

            return blank;
        }

        private static bool IsSingleton(Type t)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
            {
                if (b.IsGenericType && b.GetGenericTypeDefinition().Name.EndsWith("Singleton`1"))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The JSON contract of Unity's serializer: fields only, by Unity's rules; when writing, a null
    /// string is "", a null collection empty and a null [Serializable] class a default instance.
    /// </summary>
    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        internal static readonly UnityContractResolver Instance = new UnityContractResolver();

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            return Serialization.SerializedFields(objectType).Cast<MemberInfo>().ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            property.ValueProvider = new NullAsEmpty((FieldInfo) member);
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            contract.DefaultCreator = () => Serialization.CreateInstance(objectType);
            contract.OverrideCreator = null;
            contract.CreatorParameters.Clear();
            return contract;
        }

        private sealed class NullAsEmpty : IValueProvider
        {
            private readonly FieldInfo _field;

            public NullAsEmpty(FieldInfo field)
            {
                _field = field;
            }

            public void SetValue(object target, object value)
            {
                _field.SetValue(target, value);
            }

            public object GetValue(object target)
            {
                object value = _field.GetValue(target);
                if (value != null)
                {
                    return value;
                }

                Type t = _field.FieldType;
                if (t == typeof(string))
                {
                    return string.Empty;
                }

                if (Serialization.ElementType(t) != null)
                {
                    return Serialization.EmptyCollection(t);
                }

                return typeof(Object).IsAssignableFrom(t) ? null : Serialization.CreateInstance(t);
            }
        }
    }
}
