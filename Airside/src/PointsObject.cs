/*
 * Animates a floating points label. After Init gives it start and end transforms and a colour,
 * Update fades the text alpha from 1 towards 0, moves the label between the two transforms and
 * shrinks it to 0.6 scale over a slightly randomised time, then destroys the object. SetText only
 * sets the label text.
 */
using UnityEngine;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Text))]
public class PointsObject : MonoBehaviour
{
    public Transform OriginalPosition, DestinationPosition;
    [SerializeField]
    private float _timeToFadeAway = 1.5f;

    private bool _stopFading;
    private float _elapsedTime;
    private Text _textInstance;
    private Color _originalColor;
    private bool _inited;

    //------------------------------------------------------------------------------------//

    void Update()
    {
        // Nothing animates until Init has set the transforms and the colour.
        if (!_inited)
        {
            return;
        }
        if (_stopFading)
        {
            return;
        }
        _elapsedTime += Time.deltaTime;
        var percentage = _elapsedTime / _timeToFadeAway;
        _textInstance.color = new Color(_originalColor.r, _originalColor.g, _originalColor.b, 1 - percentage);
        // Vector3.Lerp clamps, so the last frame lands on the destination and at 0.6 scale.
        transform.position = Vector3.Lerp(OriginalPosition.position, DestinationPosition.position, percentage);
        transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.6f, 0.6f, 0.6f), percentage);
        if (_elapsedTime > _timeToFadeAway)
        {
            _stopFading = true;
            // _stopFading keeps Update from animating again before the destroy takes effect.
            Destroy(gameObject);
        }
    }

    //------------------------------------------------------------------------------------//

    public void Init(Transform origin, Transform destination, Color color)
    {
        this.CheckComponentExists(ref _textInstance);

        _originalColor = color;
        OriginalPosition = origin;
        // The start is placed using the origin's local position; from the first Update on,
        // position follows the world positions of the two transforms.
        transform.localPosition = OriginalPosition.localPosition;
        DestinationPosition = destination;

        _timeToFadeAway = Random.Range(_timeToFadeAway * 0.8f, _timeToFadeAway * 1.2f);

        _inited = true;
    }

    //------------------------------------------------------------------------------------//

    public void SetText(string localisedString)
    {
        this.CheckComponentExists(ref _textInstance);
        _textInstance.text = localisedString;
    }
}
