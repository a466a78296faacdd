// Stand-in for the Unity engine (UnityEngine.GameObject): components, active state, tag/layer, scene, lookups, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal int sceneHandle;
        internal bool isPrefab;           // an asset: outside every scene, never active, found by no lookup
        bool activeSelfValue = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            base.name = name;
            sceneHandle = SceneManager.ActiveSceneHandle;
            UnityRuntime.Register(this);
            transformComponent = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            AttachComponent(transformComponent);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // A prefab asset (a placeholder for one the game loads or references): its clones live in the scene.
        internal static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.isPrefab = true;
            go.sceneHandle = 0;
            return go;
        }

        public GameObject gameObject => this;
        public Transform transform => transformComponent;
        public Scene scene => new Scene(transformComponent.root.gameObject.sceneHandle);
        /// <summary>
        /// Any int is kept in this stub; Unity rejects a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub; Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        // ---- Active state ----
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                    if (!t.gameObject.activeSelfValue || t.gameObject.isPrefab) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            RefreshHierarchyState();
        }
        internal void SetActiveRaw(bool value) => activeSelfValue = value;

        // Sends Awake/OnEnable/OnDisable to every component under this object whose running state changed.
        internal void RefreshHierarchyState()
        {
            foreach (Transform t in transformComponent.SelfAndDescendants().ToArray())
            {
                GameObject go = t.gameObject;
                if (go.destroyed) continue;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed) c.RefreshState();
            }
        }

        // ---- Components ----
        internal void AttachComponent(Component c)
        {
            c.gameObjectRef = this;
            components.Add(c);
            UnityRuntime.Register(c);
            SceneManager.HoldWhileBuilding(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        readonly HashSet<Type> addingComponents = new HashSet<Type>();

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType == typeof(RectTransform) && !(transformComponent is RectTransform) ? ReplaceTransform(new RectTransform()) : null;
            // Two components may require each other: one being added is not added again for the other.
            addingComponents.Add(componentType);
            try
            {
                foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type t in req.types)
                        if (GetComponent(t) == null && !addingComponents.Any(t.IsAssignableFrom)) AddComponent(t);
            }
            finally
            {
                addingComponents.Remove(componentType);
            }
            Component c = (Component)UnityRuntime.CreateInstance(componentType);
            AttachComponent(c);
            c.RefreshState();
            return c;
        }

        Transform ReplaceTransform(RectTransform rect)
        {
            Transform old = transformComponent;
            rect.ReplaceIn(old);
            rect.gameObjectRef = this;
            components[components.IndexOf(old)] = rect;
            UnityRuntime.Register(rect);
            transformComponent = rect;
            old.destroyed = true;
            UnityRuntime.Unregister(old);
            return rect;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        internal Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        internal Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            foreach (Transform t in transformComponent.SelfAndDescendants())
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        // Unity looks only through active objects here.
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default;
        }

        // ---- Messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.SendToObject(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (Transform t in transformComponent.SelfAndDescendants().ToArray())
                if (t.gameObject.activeInHierarchy) received |= Messages.SendToObject(t.gameObject, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        // ---- Lookups (active objects only, as in Unity) ----
        // By name, or by a path of names ("A/B/C"); a leading '/' asks for a root.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = (rooted ? name.Substring(1) : name).Split('/');
            foreach (GameObject go in UnityRuntime.LiveGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parentTransform;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!rooted || t.parentTransform == null)) return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => UnityRuntime.LiveGameObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();

        // ---- Destruction and scenes ----
        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transformComponent.children.ToArray()) child.gameObject.DestroyNow();
            // OnDisable for every running component, then OnDestroy.
            foreach (Component c in components.ToArray()) c.Teardown();
            if (transformComponent.parentTransform != null) transformComponent.parentTransform.children.Remove(transformComponent);
            transformComponent.parentTransform = null;
            foreach (Component c in components) { c.destroyed = true; UnityRuntime.Unregister(c); }
            destroyed = true;
            UnityRuntime.Unregister(this);
        }

        internal void MoveToScene(int handle) => sceneHandle = handle;
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
