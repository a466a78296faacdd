/*
 * Links one hair-style toggle in character creation to a pair of hair body items, one for each
 * gender. When the toggle is switched on, the item that matches the player's stored gender goes to
 * the character creation flow. UpdateHairTypes changes the shown sprite when the gender changes,
 * and switches the toggle back on if this item is the earlier choice for that gender. The listener
 * is added on enable and removed on disable, so it relies on Awake having already found the
 * Toggle.
 */
using TORBENIA.UnityExtensions;
using static InventoryHelpers;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Toggle))]
public class CharacterCreationHairTypeSelection : MonoBehaviour
{
    Toggle _toggleButton;
    public BodyItem maleBodyItem;
    public Sprite maleImage;
    public BodyItem femaleBodyItem;
    public Sprite femaleImage;
    public Image ItemRenderingImage;

    void Awake()
    {
        this.CheckReferenceSet(maleBodyItem);
        this.CheckReferenceSet(maleImage);
        this.CheckReferenceSet(femaleBodyItem);
        this.CheckReferenceSet(femaleImage);
        _toggleButton = this.CheckComponentExists<Toggle>();
    }

    public void OnEnable()
    {
        _toggleButton.onValueChanged.AddListener(ClickedToggleButton);
    }

    public void OnDisable()
    {
        _toggleButton.onValueChanged.RemoveListener(ClickedToggleButton);
    }

    void ClickedToggleButton(bool state)
    {
        // Only the switch-on event does anything. Turning the toggle off reports nothing, and so
        // does a gender that is neither Male nor Female.
        if (state)
        {
            if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Male)
            {
                CharacterCreationFlow.Instance.ClickedHairType(maleBodyItem);
            }
            else if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Female)
            {
                CharacterCreationFlow.Instance.ClickedHairType(femaleBodyItem);
            }
        }
    }

    public void UpdateHairTypes(CharacterVisualData.CharacterGender characterGender, BodyItem currentMaleHairSelection = null, BodyItem currentFemaleHairSelection = null)
    {
        // Any gender other than Male shows the female sprite.
        ItemRenderingImage.sprite = characterGender == CharacterVisualData.CharacterGender.Male ? maleImage : femaleImage;

        // The toggle is set on only when a previous selection for this gender is passed in and it
        // is this exact item. While the component is enabled, setting isOn from off to on also
        // fires ClickedToggleButton through the listener, so the same item is reported again.
        if (characterGender == CharacterVisualData.CharacterGender.Male && currentMaleHairSelection != null && maleBodyItem == currentMaleHairSelection)
        {
            CharacterCreationFlow.Instance.ClickedHairType(maleBodyItem);
            _toggleButton.isOn = true;
        }
        else if (characterGender == CharacterVisualData.CharacterGender.Female && currentFemaleHairSelection != null && femaleBodyItem == currentFemaleHairSelection)
        {
            CharacterCreationFlow.Instance.ClickedHairType(femaleBodyItem);
            _toggleButton.isOn = true;
        }
    }
}
