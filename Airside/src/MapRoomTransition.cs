/*
 * Map button that switches rooms: enabling it hooks the button click and resets PercentageFull to
 * zero, which redraws the fill, full label and sprite through the base setter, and a click plays a
 * sound and calls SwitchRoom with the map flag.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Map icon transition
/// </summary>
public class MapRoomTransition : RoomTransition
{
    public Sprite DefaultBgImage;
    public Sprite SelectedBgImage;
    public Text RoomFullImage;
    public Image RoomPopulationFillImage;

    public Button TransitionButton
    {
        get
        {
            // Falls back to GetComponent while the field is still null, so RefreshUI also works if
            // it runs before Awake.
            if (_transitionButton == null)
                TransitionButton = GetComponent<Button>();
            return _transitionButton;
        }
        private set
        {
            _transitionButton = value;
        }
    }
    private Button _transitionButton;

    private void Awake()
    {
        // Gets components
        _transitionButton = GetComponent<Button>();
    }

    private void OnEnable()
    {
        TransitionButton.onClick.AddListener(OnClick);
        PercentageFull = 0f;
    }

    private void OnDisable()
    {
        TransitionButton.onClick.RemoveListener(OnClick);
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        RoomPopulationFillImage.fillAmount = PercentageFull;

        // Changes the background image
        var maxSize = Mathf.Approximately(PercentageFull, 1f);
        // A room counts as full only when PercentageFull is about 1, so 0.99 keeps the button
        // clickable while 1.0 disables it and shows the full label.
        TransitionButton.interactable = AllowInteractions && !maxSize;
        TransitionButton.image.sprite = AllowInteractions ? DefaultBgImage : SelectedBgImage;
        RoomFullImage.enabled = maxSize;
    }

    private void OnClick()
    {
        // Play click sound
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
        SwitchRoom(true);
    }
}
