// Stand-in for the Unity engine (UnityEngine.Object): identity, Unity's null rules, Instantiate, Destroy, FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId = 1;
        internal readonly int instanceId;
        internal bool destroyed;          // Destroy happened (the object now equals null)
        internal bool destroyPending;     // Destroy was called; it happens at the end of the frame
        string objectName;

        public Object() { instanceId = nextInstanceId++; }

        public virtual string name
        {
            // The stored name is still returned after destruction; in Unity, reading the name of a
            // destroyed object throws.
            get => objectName;
            set => objectName = value;
        }

        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";

        internal static bool IsAlive(Object o) => (object)o != null && !o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull && yNull) return true;
            if (xNull || yNull) return false;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- Destroy ----
        // At the end of the frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj) || obj.destroyPending) return;
            obj.destroyPending = true;
            UnityRuntime.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj)) obj.DestroyNow();
        }
        // Performs the destruction (OnDisable, OnDestroy, unlinking). Overridden by GameObject and Component.
        internal virtual void DestroyNow() { destroyed = true; UnityRuntime.Unregister(this); }

        /// <summary>
        /// A child object moves its whole root here without a warning; Unity logs a warning that
        /// DontDestroyOnLoad only works for root GameObjects or components on them.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MoveToScene(SceneManagement.Scene.DontDestroyOnLoadScene);
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        // Unity: objects in the scenes on active GameObjects (enabled or not); prefab assets excluded.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (Object o in UnityRuntime.LiveObjects())
            {
                if (!(o is T found)) continue;
                GameObject go = o as GameObject ?? (o as Component)?.gameObject;
                if (go == null || go.activeInHierarchy) result.Add(found);
            }
            return result.ToArray();
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => InstantiateCore(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => InstantiateCore(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => InstantiateCore(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => InstantiateCore(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => InstantiateCore(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateCore(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)InstantiateCore(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)InstantiateCore(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)InstantiateCore(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)InstantiateCore(original, parent, true, position, rotation);

        static Object InstantiateCore(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original, parent, worldPositionStays, position, rotation);
        }
    }
}
