/*
 * Puts the translation of a localisation term into the sibling Text component and refreshes it
 * whenever the language changes. Awake caches the Text and starts with an empty parameter array;
 * Start subscribes to LocalisationManager and localises once unless isNotLocalised is set. When
 * parameters are present the translation is used as a string.Format pattern. Setting
 * LocalisationTerm localises straight away.
 */
using UnityEngine;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Text))]
public class Localise : MonoBehaviour 
{
    //---------------------------------------------------------------------
    // Public accessors
    //---------------------------------------------------------------------

    public int InstanceId { get; set; }

    //---------------------------------------------------------------------
    // Public fields
    //---------------------------------------------------------------------

    public bool isNotLocalised;
    public bool isDynamicallySetLater;
    public string localisationTerm;

    //---------------------------------------------------------------------
    // Private fields
    //---------------------------------------------------------------------

    // Cache components
    private Text _textComponent;

    // Since we are using string.format, we might have dynamic ordered arguments.
    private object[] _params;

    //---------------------------------------------------------------------
    // Unity functions
    //---------------------------------------------------------------------
    void Awake()
    {
        _textComponent = this.CheckComponentExists<Text>();

        // An empty array makes LocaliseText use the plain translation until Params is set.
        _params = new object[0];
    }

    void Start () 
    {
        // Subscribed in Start, so the first localisation also picks up any language change made
        // earlier.
        LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;

        if(!isNotLocalised)
        {
            LocaliseText();
        }
    }

    void OnDestroy()
    {
        // Removed so the manager keeps no handler on a destroyed component.
        LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    //---------------------------------------------------------------------
    // Callback functions
    //---------------------------------------------------------------------
    private void OnLanguageChanged()
    {
        if (!isNotLocalised)
        {
            LocaliseText();
        }
    }


    //---------------------------------------------------------------------
    // Private functions
    //---------------------------------------------------------------------
    private void LocaliseText()
    {
        // Reads the term through the property, which returns the serialized field.
        string localisedTranslation = LocalisationManager.Instance.GetTermTranslation(LocalisationTerm);

        if(_params != null && _params.Length > 0)
        {
            // The translation acts as the format pattern: "{0} coins" with Params {5} gives "5
            // coins"; a placeholder index beyond the Params length makes string.Format throw
            // FormatException.
            Text = string.Format(localisedTranslation, _params);
        }
        else
        {
            Text = localisedTranslation;
        }
    }

    //---------------------------------------------------------------------
    // Public functions
    //---------------------------------------------------------------------
    public string LocalisationTerm
    {
        get { return localisationTerm; }
        // Re-localises at once, even when isNotLocalised is set.
        set { localisationTerm = value; LocaliseText(); }
    }

    public string Text
    {
        // Unlike the setter, the getter has no null check and throws before Awake has cached the
        // component.
        get { return _textComponent.text; }
        set 
        {
            // Writes are dropped when no Text component has been cached.
            if(_textComponent == null)
            {
                return;
            }

            _textComponent.text = value; 
        }
    }

    // Setter only - for when T3xT has dynamic text
    public object[] Params
    {
        // Setting Params does not refresh the text; set Params before LocalisationTerm so the term
        // setter formats with them.
        set { _params = value; }
    }

}
