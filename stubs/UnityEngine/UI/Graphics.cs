// Stand-in for the Unity engine (UnityEngine.Canvas, CanvasGroup, RectTransformUtility and the UnityEngine.UI graphics Graphic,
// MaskableGraphic, Text, Image, RawImage): they hold what they would show; nothing is drawn. A canvas without a world camera is a
// screen overlay: its rect covers the screen, one unit a pixel, as Unity lays it out. A graphic is hit by a screen point inside its
// rect, unless a CanvasGroup above it blocks raycasts.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        // The camera of a camera-space or world-space canvas; none for a screen overlay.
        public Camera worldCamera { get; set; }

        // An overlay canvas's rect is the screen.
        internal void FitToScreen()
        {
            if (worldCamera != null || !(transform is RectTransform rt) || rt.parent != null) return;
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            rt.rotation = Quaternion.identity;
            rt.localScale = Vector3.one;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        // Whether the groups on this object and its parents let it take clicks (or raycasts).
        internal static bool Allows(GameObject go, bool forInteraction)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !(forInteraction ? g.interactable : g.blocksRaycasts)) return false;
            return true;
        }
    }

    public static class RectTransformUtility
    {
        // The point on the rect's plane under the screen point, in the rect's local space. A null camera is a screen overlay.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f);
            float along = Vector3.Dot(ray.direction, normal);
            if (Math.Abs(along) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / along;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(distance));
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;

        // Whether a click at this screen point lands on this graphic.
        internal bool Raycast(Vector2 screenPoint, Canvas canvas)
        {
            if (!isActiveAndEnabled || rectTransform == null || !CanvasGroup.Allows(gameObject, false)) return false;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, canvas.worldCamera, out Vector2 local)) return false;
            Rect r = rectTransform.rect;
            return local.x >= r.xMin && local.x < r.xMax && local.y >= r.yMin && local.y < r.yMax;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
