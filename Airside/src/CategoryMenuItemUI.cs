/*
 * A category toggle in the phrase-chat menu. Its Term is the localisation key of a child Localise,
 * and when the toggle turns on it asks the chat UI to show that category's phrases.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(Toggle))]
public class CategoryMenuItemUI : MonoBehaviour
{
    private Localise _localise;

    public Toggle ToggleInstance { get; private set; }

    void Awake()
    {
        ToggleInstance = GetComponent<Toggle>();

        _localise = GetComponentInChildren<Localise>();
        if (_localise == null)
        {
            throw new Exception("Chat Menu Item requires a child object with a Localise component");
        }
    }

    void OnEnable()
    {
        // The listener is added here and removed in OnDisable, so enabling the item again never
        // adds a second listener.
        ToggleInstance.onValueChanged.AddListener(OnCategoryChanged);
    }

    void Update()
    {
        transform.localScale = Vector3.one;
    }

    void OnDisable()
    {
        ToggleInstance.onValueChanged.RemoveListener(OnCategoryChanged);
    }

    public String Term
    {
        get { return _localise.LocalisationTerm; }
        set { _localise.LocalisationTerm = value; }
    }

    private void OnCategoryChanged(bool state)
    {
        if (state)
        {
            UIManager.Instance.ChatUIInstance.RefreshData(Term);
        }
    }
}
