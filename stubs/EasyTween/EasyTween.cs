// Stand-in for the EasyTween UI asset (EasyTween): OpenCloseObjectAnimation toggles its object
// between open and closed, scaling it in (or out) over frames; a closed object ends inactive.
using UnityEngine;

public class EasyTween : MonoBehaviour
{
    private const float DURATION = 0.25f;

    private bool _isOpen;
    private bool _animating;
    private float _elapsed;

    public void OpenCloseObjectAnimation()
    {
        _isOpen = !_isOpen;
        _elapsed = 0f;
        _animating = true;
        if (_isOpen)
        {
            transform.localScale = Vector3.zero;
            gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        if (!_animating) return;
        _elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(_elapsed / DURATION);
        transform.localScale = Vector3.one * (_isOpen ? t : 1f - t);
        if (t < 1f) return;
        _animating = false;
        if (!_isOpen) gameObject.SetActive(false);
    }
}
