/*
 * Adds press-and-drag tracking to the avatar view. Each press resets the record, and each drag
 * keeps the largest horizontal delta seen in a single event. IsADrag then lets subclasses tell a
 * drag from a tap: deltas of 0.4 then 1.3 count as a drag, since 1.3 passes 1.0.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(RawImage))]
public class InteractiveAvatarViewUI : BaseAvatarViewUI, 
    IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    private const float XDRAG_TRESHOLD = 1.0f;

    private float _xDeltaDrag;
    protected bool IsADrag { get { return _xDeltaDrag > XDRAG_TRESHOLD; } }

    protected override void Awake()
    {
        base.Awake();
        _xDeltaDrag = 0.0f;
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        _xDeltaDrag = 0.0f;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        _xDeltaDrag = Mathf.Max(
            Mathf.Abs(eventData.delta.x),
            _xDeltaDrag
            );
    }
}
