/*
 * Runs the phrase-chat panel, built from LocalisationManager.Instance.Categories, which maps each
 * category key to its list of phrase keys. The first showing builds one toggle per category and a
 * shared pool of phrase items as large as the biggest category. Choosing a category refills that
 * pool and turns its items on one after another. Showing the panel also stands the player up,
 * stops movement and hides HUD pieces, and hiding reverses these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;
using System.Collections;
using System.Collections.Generic;

public class ChatUI : MonoBehaviour 
{
    private bool _isShown;
    private bool _isInitialized;

    private List<ChatMenuItemUI> _termsChatMenuItems;
    private List<CategoryMenuItemUI> _categoriesChatMenuItems;

    public EasyTween CloseButtonTween;
    public ChatMenuItemUI ChatItemUIPrefab;
    public CategoryMenuItemUI ChatCategoryPrefab;
    public RectTransform ItemContentRectTransform;
    public ToggleGroup CategoryContentRectTransform;
    public FullScreenBackgroundUI FullScreenBackground;
    [Range(0f, 1f)]
    public float WaitTimeToEnableChatTerms = 0.1f;

    void Awake()
    {
        this.CheckReferenceSet(ChatItemUIPrefab);
        this.CheckReferenceSet(ChatCategoryPrefab);

        this.CheckReferenceSet(FullScreenBackground);
        this.CheckReferenceSet(ItemContentRectTransform);
        this.CheckReferenceSet(CategoryContentRectTransform);

        _termsChatMenuItems = new List<ChatMenuItemUI>();
        _categoriesChatMenuItems = new List<CategoryMenuItemUI>();
    }

    public void ShowChatUI(bool state)
    {
        // A call with the current state does nothing, so the side effects below run once per
        // change.
        if (_isShown == state)
        {
            return;
        }

        // This is set before the empty-data check. That lets the nested hide call below get past
        // the guard above when it reaches this component, so it can undo this state.
        _isShown = state;

        if (state)
        {
            if (LocalisationManager.Instance.Categories.Count == 0)
            {
                TORBENIADebug.LogWarning(string.Format("ChatUI.ShowChatUI() - No phrase chat data so hiding phrase chat UI."));
                UIManager.Instance.ChatUIInstance.ShowChatUI(false);
                return;
            }

            // The pool is built only once, so its size is fixed by the categories present at the
            // first showing.
            if (!_isInitialized)
            {
                InitChatItems();
            }
        }

        FullScreenBackground.Toggle = state;

        if (state)
        {
            CloseButtonTween.OpenCloseObjectAnimation();
        }

        if (PlayerAPI.Instance != null)
        {
            if (state)
            {
                PlayerAPI.Instance.PlayerChairHelperInstance.StandUp();
            }

            PlayerAPI.Instance.PlayerMovement.ToggleMovement(!state, true);
        }

        UIManager.Instance.PlayerHUDUIInstance.ShowPlayerHUDUI(!state);
        UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.ShowAvatarView(!state);
        UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.ShowSparePartUI(!state);
    }

    public void ToggleChatUI()
    {
        ShowChatUI(!ChatUIIsShowing);
    }

    public bool ChatUIIsShowing
    {
        get { return FullScreenBackground.Toggle; }
    }

    public void RefreshData(string term)
    {
        DisableAllTerms();
        // Stopping the delayed enables left over from the previous category keeps them from
        // turning on items that now hold the new category's phrases.
        StopAllCoroutines();

        // term must be a key of Categories. The pool is at least as large as any category, so
        // every index below has an item, and items past the end of the list stay disabled.
        List<string> translations = LocalisationManager.Instance.Categories[term];

        for (int i = 0; i < translations.Count; i++)
        {
            _termsChatMenuItems[i].Term = translations[i];
            // The delay grows by WaitTimeToEnableChatTerms for each item. With 0.1 and four
            // phrases, the items appear at 0, 0.1, 0.2 and 0.3 seconds.
            StartCoroutine(WaitAndEnableTerm(_termsChatMenuItems[i], WaitTimeToEnableChatTerms * i));
        }
    }

    IEnumerator WaitAndEnableTerm(ChatMenuItemUI termsChatMenuItem, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        termsChatMenuItem.gameObject.SetActive(true);
    }

    private void DisableAllTerms()
    {
        foreach (ChatMenuItemUI termsChatMenuItem in _termsChatMenuItems)
        {
            termsChatMenuItem.gameObject.SetActive(false);
        }
    }

    private void InitChatItems()
    {
        int largestCategorySize = 0;
        
        foreach(KeyValuePair<string, List<string>> kvpCategory in LocalisationManager.Instance.Categories)
        {
            if (kvpCategory.Value.Count > largestCategorySize)
            {
                largestCategorySize = kvpCategory.Value.Count;
            }
        }

        // With categories of 3, 7 and 5 phrases, 7 phrase items are spawned and reused for every
        // category.
        SpawnChatItems(largestCategorySize);
        SpawnCategoryItems(LocalisationManager.Instance.Categories);
        
        _isInitialized = true;
    }

    private void SpawnChatItems(int count)
    {
        for (int i = 0; i < count; i++)
        {
            ChatMenuItemUI itemUI = Instantiate(ChatItemUIPrefab);
            itemUI.transform.SetParent(ItemContentRectTransform);
            _termsChatMenuItems.Add(itemUI);
            itemUI.name = "ChatItem" + i;
        }
    }

    private void SpawnCategoryItems(Dictionary<string, List<string>> listOfCategories)
    {
        foreach (KeyValuePair<string, List<string>> category in listOfCategories)
        {
            CategoryMenuItemUI itemUI = Instantiate(ChatCategoryPrefab);
            itemUI.transform.SetParent(CategoryContentRectTransform.transform);
            _categoriesChatMenuItems.Add(itemUI);

            itemUI.ToggleInstance.group = CategoryContentRectTransform;

            itemUI.Term = category.Key;
            itemUI.name = string.Format("{0}Category", category.Key);
        }

        // Index 0 exists because ShowChatUI only initialises when at least one category is
        // present. The first category in dictionary order starts selected, and its phrases are
        // loaded.
        _categoriesChatMenuItems[0].ToggleInstance.isOn = true;
        RefreshData(_categoriesChatMenuItems[0].Term);
    }
}
