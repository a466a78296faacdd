// Stand-in for the Unity engine (Object.Instantiate): clones a hierarchy with its components and their field values; references inside the clone point at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (sourceGo == null)
            {
                // A plain asset (material, scriptable object...): a copy with its fields.
                Object copy = (Object)UnityRuntime.CreateInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, original.GetType(), typeof(Object), map);
                copy.name = original.name + "(Clone)";
                UnityRuntime.Register(copy);
                return copy;
            }

            // 1. Objects and components, no messages yet.
            GameObject root = CloneObjects(sourceGo.transform, null, map);
            root.name = sourceGo.name + "(Clone)";
            // 2. Field values, references remapped into the clone.
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component src && !(src is Transform))
                    CopyFields(src, pair.Value, src.GetType(), StopType(src), map);
            // 3. Place it.
            Transform rt = root.transform;
            Transform srcT = sourceGo.transform;
            if (parent != null) parent.AttachChildRaw(rt);
            root.sceneHandle = SceneManagement.SceneManager.ActiveSceneHandle;
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                rt.position = srcT.position;
                rt.rotation = srcT.rotation;
                if (parent != null) rt.localScale = Vector3.Scale(srcT.lossyScale, Transform.Inverse(parent.lossyScale));
            }
            // 4. Awake and OnEnable, as for a freshly loaded object.
            root.RefreshHierarchyState();
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CloneObjects(Transform src, Transform parentClone, Dictionary<object, object> map)
        {
            GameObject s = src.gameObject;
            var go = src is RectTransform ? new GameObject(s.name, typeof(RectTransform)) : new GameObject(s.name);
            go.SetActiveRaw(s.activeSelf);
            go.tag = s.tag;
            go.layer = s.layer;
            go.transform.CopyPose(src);
            if (parentClone != null) parentClone.AttachChildRaw(go.transform);
            map[s] = go;
            map[src] = go.transform;
            foreach (Component c in s.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)UnityRuntime.CreateInstance(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabledValue = b.enabledValue;
                go.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.children) CloneObjects(child, go.transform, map);
            return go;
        }

        // The engine's own bookkeeping above these types is not copied.
        static Type StopType(Component c) => c is MonoBehaviour ? typeof(MonoBehaviour) : c is Behaviour ? typeof(Behaviour) : typeof(Component);

        static void CopyFields(object src, object dst, Type type, Type stop, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    // Game scripts: what Unity serializes (public or [SerializeField], of a serializable type). Stand-ins: all their state.
                    if (!engineType && !(IsSerializedField(f) && IsSerializableType(f.FieldType))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        static bool IsSerializedField(FieldInfo f)
            => (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false);

        static bool IsSerializableType(Type t)
        {
            // Any struct passes here, but Unity copies a game's own struct only when it is marked
            // [Serializable].
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true;
        }

        static bool FromStandIn(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                if (t.Assembly == engineAssembly) return true;
            return false;
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType || value is Delegate) return value;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Object) return value;          // outside the cloned hierarchy: same reference
            if (value is UnityEventBase ev) { object fresh = ev.CloneEmpty(); map[value] = fresh; return fresh; }
            if (value is Array array && array.Rank == 1)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (value is IDictionary dict && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry e in dict) copy[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return copy;
            }
            // Serializable classes (Unity copies them), and the stand-ins' own state objects, also those a game class
            // extends (the game's PlayMaker actions, held by the FSM that Unity serializes with its component).
            bool serializable = t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true;
            if (depth < 10 && t.IsClass && (serializable || FromStandIn(t)))
            {
                object copy = UnityRuntime.CreateInstance(t);
                // Two fields sharing one serializable object share one copy here; Unity's plain
                // serialization gives each field its own.
                map[value] = copy;
                CopyFields(value, copy, t, typeof(object), map);
                return copy;
            }
            return value;
        }
    }
}
