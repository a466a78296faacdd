// Stand-in for the Unity engine (UnityEngine.RectTransform): a Transform with a size. Anchors and pivot stay at the centre
// (nothing in the project moves them), so anchoredPosition is the local position and the rect is centred on it.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        internal override void CopyPose(Transform other)
        {
            base.CopyPose(other);
            if (other is RectTransform r) sizeDeltaValue = r.sizeDeltaValue;
        }

        public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect => new Rect(-sizeDeltaValue.x / 2f, -sizeDeltaValue.y / 2f, sizeDeltaValue.x, sizeDeltaValue.y);
    }
}
