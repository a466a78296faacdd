/*
 * A button for one emote. When it is enabled, UpdateButton unlocks it only if the emote's costume
 * set is fully purchased, shows the lock icon and a grey tint otherwise, and sets the icon. A
 * click plays a sound. An unlocked emote then closes the emote menu and spawns the emote's
 * resource object, or shows a can't-do-that warning; a locked one shows an error. EmotePanelUI
 * assigns Id and EmoteItem.
 */
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class EmoteMenuItemUI : MonoBehaviour
{
    public string Id;
    public GameObject LockIcon;
    public Color GreyDisabledColor = Color.gray;

    private Button _buttonComponent;
    private bool _interactable = true;

    public EmoteItem EmoteItem { get; set; }
    public bool Interactable { get { return _interactable; } set { _interactable = value; } }

    private void Awake()
    {
        _buttonComponent = this.CheckComponentExists<Button>();
    }

    private void OnEnable()
    {
        // The listener is paired with its removal in OnDisable, so it is never added twice.
        // Enabling also refreshes the lock state.
        _buttonComponent.onClick.AddListener(OnClick);
        UpdateButton();
    }

    private void OnDisable()
    {
        _buttonComponent.onClick.RemoveListener(OnClick);
    }

    private void OnClick()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        if (Interactable)
        {
            // The spawner decides from the emote's collision type whether it can spawn now.
            if (PlayerAPI.Instance.NetworkSpawner.CanSpawnResource(EmoteItem.CollisionType))
            {
                //turn on movement
                PlayerAPI.Instance.PlayerMovement.ToggleMovement(true, true, true);

                //close ui
                UIManager.Instance.EmoteUIInstance.ToggleEmoteUI();

                //spawn object
                var resourcePath = EmoteHelper.GetResourcePath(EmoteItem.itemId);
                // Unlike consumables, no server request is made, because emotes have no use count.
                PlayerAPI.Instance.NetworkSpawner.SpawnResourceObject(resourcePath, EmoteItem.CollisionType);
            }
            else
            {
                UIManager.Instance.EmoteUIInstance.ShowErrorCantDoThatRightNow();
            }
        }
        else
        {
            // For an emote id the catalog lookup in ShowErrorUI finds nothing, so the locked-emote
            // message is shown.
            UIManager.Instance.EmoteUIInstance.ShowErrorUI(Id);
        }
    }

    public void UpdateButton()
    {
        // Until EmoteItem is assigned, the button keeps its default interactable state and its
        // current icon.
        if (EmoteItem == null)
        {
            return;
        }

        //enable interaction if the full costume set has been purchased
        Interactable = CostumeManager.Instance.HasFullSetPurchased(EmoteItem.CostumeSetName);

        //always show lock on button if wrong set
        LockIcon.SetActive(!Interactable);

        //replace icon sprite 
        _buttonComponent.image.sprite = EmoteItem.Icon;

        //colorize icon sprite
        _buttonComponent.image.color = (Interactable) ? Color.white : GreyDisabledColor;
    }
}
