// Stand-in for the Unity engine (UnityEngine.Component, UnityEngine.Behaviour): a part of a GameObject; forwards lookups and messages to it.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;
        internal bool awoken;
        internal bool heldForLoad;  // made while a scene builds: its messages wait until the build is done

        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transformComponent;
        public override string name { get => gameObjectRef?.name; set { if (gameObjectRef != null) gameObjectRef.name = value; } }
        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }

        // True while the engine sends this component its per-frame messages.
        internal virtual bool IsRunning => !destroyed && gameObjectRef != null && gameObjectRef.activeInHierarchy;

        // Called whenever the owner's active state may have changed: Awake the first time the object is active.
        internal virtual void RefreshState()
        {
            if (!awoken && !destroyed && !heldForLoad && gameObjectRef.activeInHierarchy)
            {
                awoken = true;
                Messages.Send(this, "Awake");
            }
        }

        // The component goes: OnDestroy if it was ever awake.
        internal virtual void Teardown()
        {
            if (awoken) Messages.Send(this, "OnDestroy");
        }

        internal override void DestroyNow()
        {
            if (destroyed || this is Transform) return; // Unity refuses to destroy a Transform
            Teardown();
            gameObjectRef.components.Remove(this);
            destroyed = true;
            UnityRuntime.Unregister(this);
        }

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();

        public void SendMessage(string methodName) => gameObjectRef.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObjectRef.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObjectRef.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => gameObjectRef.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => gameObjectRef.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => gameObjectRef.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool enableSent;   // OnEnable was sent and OnDisable not yet
        internal bool started;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (!destroyed && gameObjectRef != null) RefreshState();
            }
        }
        public bool isActiveAndEnabled => IsRunning;

        internal override bool IsRunning => enabledValue && base.IsRunning;

        internal override void RefreshState()
        {
            base.RefreshState();
            if (destroyed || heldForLoad) return;
            bool run = IsRunning;
            if (run && !enableSent)
            {
                enableSent = true;
                Messages.Send(this, "OnEnable");
            }
            else if (!run && enableSent)
            {
                enableSent = false;
                Messages.Send(this, "OnDisable");
            }
            if (!gameObjectRef.activeInHierarchy) OnInactive();
        }

        // The owning GameObject is inactive (a MonoBehaviour's coroutines stop then, even when it was disabled).
        internal virtual void OnInactive() { }

        internal override void Teardown()
        {
            if (enableSent)
            {
                enableSent = false;
                Messages.Send(this, "OnDisable");
            }
            base.Teardown();
        }
    }
}
