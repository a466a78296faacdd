/*
 * Animates the local player's blob image below the avatar. It picks a random target color every
 * TimeBetweenColorChanges seconds through InvokeRepeating. Each frame, Update blends toward that
 * target from the color captured at the last pick, while a separate triangle wave pulses alpha and
 * scale. Start does this setup only when the object is the player avatar; otherwise the component
 * disables itself, so Update never runs.
 */
using UnityEngine;
using TORBENIA.UnityExtensions;

public class AvatarAnimatedFootTexture : MonoBehaviour {

	public float TimeBetweenColorChanges = 5;
	[Range(0.1f, 10)]
	public float TimeToFadeInOut = 0.5f;

	[Range(0.0f, 1f)]
	public float MinimumTransparency;

	[Range(0.0f, 2f)]
	public float ScaleMultiplier = 1.2f;

	private Color _currentColor = Color.white;
	private Vector3 _maxScale;
	private Color _targetColor;
	private Vector3 _originalScale;

    private UnityEngine.UI.Image _playerBlobImage;
    private float _elapsedTimeFading;
    private float _elapsedTimeSmoothing;

	void Start () {
        _playerBlobImage = PlayerAPI.Instance.PlayerOHD.PlayerOhdui.PlayerBlobImage;

		if (gameObject.IsPlayerAvatar())
        {
            // Set parent relative to player to have self transform cached, and  enable image so it triggers render pass.
            _playerBlobImage.transform.parent.SetParent(PlayerAPI.Instance.transform, true);
            _playerBlobImage.transform.parent.localPosition = new Vector3(0, 1, 0);

            _playerBlobImage.enabled = true;

            _originalScale = _playerBlobImage.rectTransform.localScale;
            // With the default multiplier of 1.2, a scale of (1,1,1) grows to (1.2,1.2,1.2) at the
            // peak of the alpha wave.
            _maxScale = _originalScale * ScaleMultiplier;

            // The method is named by string, so it must match ChangeAvatarBlobColour exactly. The
            // interval is read only once here, so changing TimeBetweenColorChanges later alters
            // how fast Update blends but not how often a new color is picked.
            InvokeRepeating("ChangeAvatarBlobColour", 0, TimeBetweenColorChanges);
        }
		else
		{
			enabled = false;
		}
    }

    public void ChangeAvatarBlobColour ()
	{
        _elapsedTimeSmoothing = 0;
        // Blending from the image's present color, rather than from the old target, means a new
        // pick never makes the color jump.
        _currentColor = _playerBlobImage.color;
        // Reseeds Unity's global generator with a value drawn from it before the three channel
        // draws, which also changes the sequence every other UnityEngine.Random caller sees.
        UnityEngine.Random.seed = UnityEngine.Random.Range (11, 10000);
        float r = UnityEngine.Random.value;
        float g = UnityEngine.Random.value;
        float b = UnityEngine.Random.value;

        _targetColor = new Color(r, g, b);
    }

    public void Update ()
    {
        _elapsedTimeFading += Time.deltaTime;
        _elapsedTimeSmoothing += Time.deltaTime;

        // t reaches 1 about when the next pick resets the smoothing timer; Color.Lerp clamps t, so
        // any overshoot holds the target.
        float t = _elapsedTimeSmoothing / TimeBetweenColorChanges;
        Color lerptColor = Color.Lerp(_currentColor, _targetColor, t);

        float a = lerptColor.a;

        // Triangle wave: with TimeToFadeInOut 0.5, at 0.25s wave is 0.5 and a is 0.5; at 0.75s
        // wave is 1.5 and a is 0.5; once past 1s wave exceeds 2, so a drops to 0 and the timer
        // restarts. When wave is exactly 1 or 2, no branch matches and a keeps the blended color's
        // alpha.
        float wave = _elapsedTimeFading * 1f / TimeToFadeInOut;
        if (wave < 1)
        {
            a = wave;
        }
        else if (wave > 1 && wave < 2)
        {
            a = 2 - wave;
        }
        else if (wave > 2)
        {
            a = 0;

            _elapsedTimeFading = 0;
        }

        // Only the color's alpha is floored by MinimumTransparency; the scale on the next line
        // uses the unfloored a.
        lerptColor.a = Mathf.Max(MinimumTransparency, a); //scale between the dim colour and max colour
		_playerBlobImage.color = lerptColor;
		_playerBlobImage.rectTransform.localScale = Vector3.Lerp(_originalScale, _maxScale, a);
    }
}
