// Stand-in for Object.Instantiate: a deep clone of a GameObject with its components and children,
// serialized fields copied and references inside the clone pointed at the clone's own parts.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>
        /// Clones a GameObject, a component (with its object) or a ScriptableObject. The clone
        /// wakes once it stands in its place, if it is active there.
        /// </summary>
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (original == null)
            {
                throw new System.ArgumentException("The Object you want to instantiate is null.");
            }

            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.CreateInstance(so.GetType());
                copy.name = so.name + "(Clone)";
                CopyFields(so, copy, new Dictionary<Object, Object>());
                return copy;
            }

            var sourceObject = original as GameObject ?? ((Component) original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            EngineLoop.DeferFillIn++;
            int asset = EngineLoop.BuildingAsset;
            EngineLoop.BuildingAsset = 0;
            bool active = sourceObject.activeSelf;
            try
            {
                clone = CloneTree(sourceObject, map);
                clone.name = sourceObject.name + "(Clone)";
                foreach (var pair in map)
                {
                    if (pair.Key is Component src && !(src is Transform))
                    {
                        CopyFields(src, pair.Value, map);
                        if (src is Behaviour b)
                        {
                            ((Behaviour) pair.Value).SetEnabledQuietly(b.enabled);
                        }

                        if (src is MonoBehaviour script)
                        {
                            ((MonoBehaviour) pair.Value).NeedsFillIn = script.NeedsFillIn;
                        }
                    }
                }
            }
            finally
            {
                EngineLoop.DeferFillIn--;
                EngineLoop.BuildingAsset = asset;
            }

            var t = clone.transform;
            if (parent != null)
            {
                // When no position is given, worldPositionStays is not used, and the clone keeps
                // the source's local position, rotation and scale under the new parent. Unity's
                // Instantiate with instantiateInWorldSpace true instead keeps the original's world
                // pose.
                t.SetParent(parent, worldPositionStays && position.HasValue);
            }

            if (position.HasValue)
            {
                t.position = position.Value;
            }

            if (rotation.HasValue)
            {
                t.rotation = rotation.Value;
            }

            if (active)
            {
                clone.SetActive(true);
            }

            return original is GameObject ? (Object) clone : map[original];
        }

        /// <summary>
        /// Builds the clone's objects and components, inactive and asleep, recording each pair.
        /// </summary>
        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var src = source.transform;
            var go = src is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.SetActive(false);
            go.tag = source.tag;
            go.IsBlank = source.IsBlank;
            go.layer = source.layer;
            var t = go.transform;
            t.localPosition = src.localPosition;
            t.localRotation = src.localRotation;
            t.localScale = src.localScale;
            if (src is RectTransform srcRect)
            {
                var rect = (RectTransform) t;
                rect.anchorMin = srcRect.anchorMin;
                rect.anchorMax = srcRect.anchorMax;
                rect.pivot = srcRect.pivot;
                rect.sizeDelta = srcRect.sizeDelta;
                rect.localPosition = srcRect.localPosition;
            }

            map[source] = go;
            map[src] = t;
            foreach (var c in source.ComponentList)
            {
                if (c is Transform)
                {
                    continue;
                }

                var existing = go.FindComponent(c.GetType());
                var copy = existing != null && !map.ContainsValue(existing) ? existing : go.AddComponent(c.GetType());
                map[c] = copy;
            }

            foreach (var child in src.Children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParent(t, false);
                if (child.gameObject.activeSelf)
                {
                    childClone.SetActive(true);
                }
            }

            return go;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in Serialization.SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
        }

        /// <summary>
        /// A serialized value as the clone holds it: references into the clone remapped, assets
        /// shared, collections and [Serializable] classes copied.
        /// </summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }

            if (value is Object obj)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }

            var type = value.GetType();
            if (type.IsArray)
            {
                var array = (System.Array) value;
                var copy = System.Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }

                return copy;
            }

            if (value is IList list && Serialization.ElementType(type) != null)
            {
                var copy = (IList) System.Activator.CreateInstance(type);
                foreach (var item in list)
                {
                    copy.Add(CopyValue(item, map));
                }

                return copy;
            }

            if (type.IsValueType && type.Namespace == "UnityEngine")
            {
                return value;
            }

            var instance = Serialization.CreateInstance(type);
            CopyFields(value, instance, map);
            return instance;
        }
    }
}
