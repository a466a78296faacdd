/*
 * Scrolls a material's main texture offset while ToggleOffset(true) is in effect, adding speed
 * times frame time on each axis every frame. An axis that passes 1 drops by 1, so 0.98 + 0.05 =
 * 1.03 becomes 0.03 and offsets stay near 0..1.
 */
using UnityEngine;
using TORBENIA.UnityExtensions;
using TORBENIA.GeneralExtensions;

public class LoopableOffset : MonoBehaviour
{
    public Material MaterialToOffset;
    [Range(0, 1)]
    public float OffsetSpeedX;

    [Range(0, 1)]
    public float OffsetSpeedY;

    public bool IsOffsetting { get { return _isOffset; } }

    private bool _isOffset;
    private Vector2 _offset;

    void Start()
    {
        MonobehaviourHelpers.CheckReferenceSet(this, MaterialToOffset);
    }

    void Update()
    {
        if (_isOffset)
        {
            // The offset is reread from the material each frame, so a value set elsewhere is
            // continued from.
            _offset = MaterialToOffset.mainTextureOffset;

            _offset.x += OffsetSpeedX * Time.deltaTime;
            _offset.y += OffsetSpeedY * Time.deltaTime;

            if (_offset.x > 1)
            {
                _offset.x -= 1;
            }
            if (_offset.y > 1)
            {
                _offset.y -= 1;
            }

            MaterialToOffset.mainTextureOffset = _offset;
        }
    }

    public void ToggleOffset(bool state)
    {
        _isOffset = state;
    }
}
