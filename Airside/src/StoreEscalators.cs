/*
 * Scrolls this renderer's material texture vertically every frame to animate the escalator steps.
 */
using UnityEngine;

public class StoreEscalators : MonoBehaviour
{
    public float AnimationSpeed = -0.3f;

    private Material _material;

    private Vector2 _currentAnimationValue = Vector2.zero;
   
    public void Awake()
    {
        _material = GetComponent<MeshRenderer>().material;
    }

    public void Update()
    {
        _currentAnimationValue.y -= AnimationSpeed*Time.deltaTime;

        // Keeps the offset in the 0 to 1 range; the default speed of -0.3 adds 0.3 per second, so
        // 1.05 wraps to 0.05.
        if (_currentAnimationValue.y < 0)
            _currentAnimationValue.y++;
        if (_currentAnimationValue.y > 1)
            _currentAnimationValue.y--;

        _material.mainTextureOffset = _currentAnimationValue;
    }
}
