using UnityEngine;

public class DestinationMarker : MonoBehaviour {

    private Renderer _renderer;
    private Vector3 _originalScale;
    private float _currentAnimationTime;

    // set up in the inspector
    public float animationTime = 1f;
    public Vector3 animationScaleDelta = Vector3.one;

	private void Awake()
    {
        _renderer = GetComponent<Renderer>();
        _currentAnimationTime = 0f;
        _originalScale = transform.localScale;
    }
	
	// Update is called once per frame
	void Update () 
    {
		// fading away and scaling up the marker
        if (_currentAnimationTime < animationTime)
        {
            // Scale grows and alpha falls linearly. With animationTime 1, at 0.25s scale is
            // original plus a quarter of the delta and alpha is 0.75.
            transform.localScale = _originalScale + animationScaleDelta * (_currentAnimationTime / animationTime);
            _renderer.material.color = new Color(_renderer.material.color.r, _renderer.material.color.g, _renderer.material.color.b, Mathf.Clamp01(1f - _currentAnimationTime / animationTime));
            _currentAnimationTime += Time.deltaTime;
        }
        // stop showing the marker if animation completed
        else
        {
            // The end state is pinned every frame, so the marker stays invisible until
            // SetNewPosition restarts the animation.
            transform.localScale = _originalScale + animationScaleDelta;
            _renderer.material.color = new Color(_renderer.material.color.r, _renderer.material.color.g, _renderer.material.color.b, 0f);
        }
	}

    // call to display the marker again
    public void SetNewPosition(Vector3 newPosition)
    {
        transform.position = newPosition;
        // Resetting the timer restarts the fade and grow from full opacity.
        _currentAnimationTime = 0f;
        transform.localScale = _originalScale;
        _renderer.material.color = new Color(_renderer.material.color.r, _renderer.material.color.g, _renderer.material.color.b, 1f);
    }
}
