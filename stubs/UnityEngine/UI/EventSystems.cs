// Stand-in for the Unity engine (UnityEngine.EventSystems: UIBehaviour, EventSystem, BaseRaycaster, PhysicsRaycaster, BaseEventData,
// PointerEventData, RaycastResult and the pointer/drag handler interfaces). EventSystem.current is the last enabled event system.
// RaycastAll asks every canvas (as its graphic raycaster would: graphics whose screen rect holds the point) and every physics
// raycaster (a ray from its camera into the colliders); results come topmost first.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => !IsAlive(s));
                return systems.Count > 0 ? systems[systems.Count - 1] : null;
            }
        }

        void OnEnable()
        {
            systems.Remove(this);
            systems.Add(this);
        }

        void OnDisable() => systems.Remove(this);

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var found = new List<RaycastResult>();

            // Graphics: later in the hierarchy draws on top, so the walk is reversed at the end.
            foreach (Component c in UnityRuntime.LiveComponents())
            {
                if (!(c is Canvas canvas) || !canvas.isActiveAndEnabled) continue;
                if (canvas.transform.parent != null && canvas.transform.parent.GetComponentInParent<Canvas>() != null) continue; // nested canvases are walked with their root
                canvas.FitToScreen();
                var graphics = new List<RaycastResult>();
                foreach (Graphic g in canvas.GetComponentsInChildren<Graphic>())
                    if (g.Raycast(eventData.position, canvas))
                        graphics.Add(new RaycastResult(g.gameObject, 0f));
                graphics.Reverse();
                found.AddRange(graphics);
            }

            // 3D objects, nearest first, behind every graphic.
            foreach (Component c in UnityRuntime.LiveComponents())
            {
                if (!(c is PhysicsRaycaster raycaster) || !raycaster.isActiveAndEnabled) continue;
                Camera cam = raycaster.GetComponent<Camera>();
                if (cam == null || !cam.isActiveAndEnabled) continue;
                foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(eventData.position)))
                    if ((cam.cullingMask & (1 << hit.collider.gameObject.layer)) != 0)
                        found.Add(new RaycastResult(hit.collider.gameObject, hit.distance));
            }
            raycastResults.AddRange(found);
        }
    }

    public abstract class BaseRaycaster : UIBehaviour { }

    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster { }

    public struct RaycastResult
    {
        internal RaycastResult(GameObject gameObject, float distance)
        {
            this.gameObject = gameObject;
            this.distance = distance;
        }

        public GameObject gameObject { get; }
        public float distance { get; }
    }

    public class BaseEventData
    {
        readonly EventSystem system;
        public BaseEventData(EventSystem eventSystem) { system = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        // The object being dragged.
        public GameObject pointerDrag { get; set; }
        // The camera of the canvas the press happened on (null for an overlay canvas).
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
}
