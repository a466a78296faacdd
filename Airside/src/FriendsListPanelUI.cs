/*
 * Drives a four-tab friends panel. Each frame, once FriendsManager reports ready, it sizes each
 * tab's element list to the manager's matching collection and then refills the elements in sorted
 * order. The numeric value of FriendListType is the index into friendsListViews,
 * friendsListElementPrefabs, contentParentObjects and the private element lists, so every one of
 * them must be set up in enum order. Toggles show or hide their tab's scroll view. The invite
 * field and button send a name-based invite, and the result comes back through the manager's
 * OnInvite event and appears on the response overlay. Start and OnDestroy add and remove the
 * OnInvite subscription, while OnEnable and OnDisable add and remove the four toggle listeners.
 */
using System;
using System.Collections.Generic;
using TORBENIA.UnityExtensions;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class FriendsListPanelUI : MonoBehaviour
{
    /// <summary>
    /// Each toggle only shows or hides the scroll view of its own list type, through the toggle
    /// callbacks below.
    /// </summary>
    public Toggle FriendsListToggle;
    public Toggle FriendRequestsToggle;
    public Toggle PendingFriendsToggle;
    public Toggle NativeAccountFriendsToggle;

    public Button inviteButton;
    public InputField inviteField;

    /// <summary>
    /// Indexed by (int)FriendListType, like the two arrays below. Awake requires this array and the
    /// prefab array to have exactly one entry per enum member.
    /// </summary>
    public ScrollRect[] friendsListViews;
    public GameObject[] friendsListElementPrefabs;
    /// <summary>
    /// Parents of the instantiated elements, one per list type in enum order. LayoutUIElements
    /// attaches new elements here.
    /// </summary>
    public ContentSizeFitter[] contentParentObjects;

    /// <summary>
    /// Overlay that shows a wait message while an invite runs and the result code afterwards.
    /// </summary>
    public FriendsResponseUI FriendsResponseUIInstance;

    /// <summary>
    /// Created in Awake only after the array size check passes. Each inner list holds the live
    /// elements of one tab. LayoutUIElements appends new elements at the end and destroys surplus
    /// ones from the front.
    /// </summary>
    private List<FriendListBaseElementUI>[] _friendsListElements; // ordered by FriendListTypeEnum
    /// <summary>
    /// The values 0 to 3 index every per-type array and list, so adding or reordering members
    /// shifts all of those indices.
    /// </summary>
    private enum FriendListType
    {
        Friend,
        Pending,
        Request,
        Account
    }

    void Awake()
    {
        var enumValues = Enum.GetValues(typeof(FriendListType));
        int size = enumValues.Length;
        // Both inspector arrays need exactly four entries. Otherwise Awake stops here and the
        // element lists are never created.
        if (friendsListViews.Length != size || friendsListElementPrefabs.Length != size)
        {
            TORBENIADebug.LogError("FriendsListPanelUI.Awake - please configure friends list panel properly");
            return;
        }

        // check all arrays for reference and other things
        foreach (ScrollRect friendsListView in friendsListViews)
        {
            this.CheckReferenceSet(friendsListView);
        }

        foreach (GameObject prefab in friendsListElementPrefabs)
        {
            this.CheckReferenceSet(prefab);
        }

        // check everything is ordered properly
        _friendsListElements = new List<FriendListBaseElementUI>[size];
        // For each type, Awake creates an empty element list and checks that the prefab at the
        // same index carries the matching subclass. For example, index 2 (Request) must have a
        // RequestsListElementUI.
        foreach (FriendListType type in enumValues)
        {
            int index = (int)type;
            _friendsListElements[index] = new List<FriendListBaseElementUI>();

            FriendListBaseElementUI component = null;
            GameObject element = friendsListElementPrefabs[index];
            switch (type)
            {
                case FriendListType.Friend:
                    component = element.GetComponent<FriendListElementUI>();
                    if (component == null)
                    {
                        TORBENIADebug.LogError(string.Format("FriendsListPanelUI.Awake - Missing component for Friend List Element Type {0}", FriendListType.Friend));
                        // Returning ends Awake itself. List types after this one get no element
                        // list, and the invite field and button below go unchecked.
                        return;
                    }
                    break;
                case FriendListType.Pending:
                    component = element.GetComponent<PendingListElementUI>();
                    if (component == null)
                    {
                        TORBENIADebug.LogError(string.Format("FriendsListPanelUI.Awake - Missing component for Friend List Element Type {0}", FriendListType.Pending));
                        return;
                    }
                    break;
                case FriendListType.Request:
                    component = element.GetComponent<RequestsListElementUI>();
                    if (component == null)
                    {
                        TORBENIADebug.LogError(string.Format("FriendsListPanelUI.Awake - Missing component for Friend List Element Type {0}", FriendListType.Request));
                        return;
                    }
                    break;
                case FriendListType.Account:
                    component = element.GetComponent<AccountFriendListElementUI>();
                    if (component == null)
                    {
                        TORBENIADebug.LogError(string.Format("FriendsListPanelUI.Awake - Missing component for Friend List Element Type {0}", FriendListType.Account));
                        return;
                    }
                    break;
                default:
                    TORBENIADebug.LogError("FriendsListPanelUI.Awake - Please handle this friend list type");
                    break;
            }
        }

        this.CheckReferenceSet(inviteField);
        this.CheckReferenceSet(inviteButton);
    }

    void Start()
    {
        // Subscribed once here and removed only in OnDestroy. Invite results therefore still reach
        // OnInvite while the panel is disabled.
        FriendsManager.Instance.OnInvite += OnInvite;
    }

    void OnEnable()
    {
        // The lambda ignores the new text because HandleInviteTextChanged reads inviteField.text
        // itself.
        inviteField.onValueChanged.AddListener((string a) => { HandleInviteTextChanged(); });
        FriendsListToggle.onValueChanged.AddListener(OnFriendsToggleCallback);
        PendingFriendsToggle.onValueChanged.AddListener(OnPendingFriendsToggleCallback);
        FriendRequestsToggle.onValueChanged.AddListener(OnFriendRequestsToggleCallback);
        NativeAccountFriendsToggle.onValueChanged.AddListener(OnNativeAccountToggleCallback);
    }

    void OnDisable()
    {
        // Hiding goes through Show(false), which also resets the overlay's texts to the wait state
        // and disables its OK button.
        FriendsResponseUIInstance.Show(false);
        FriendsListToggle.onValueChanged.RemoveListener(OnFriendsToggleCallback);
        PendingFriendsToggle.onValueChanged.RemoveListener(OnPendingFriendsToggleCallback);
        FriendRequestsToggle.onValueChanged.RemoveListener(OnFriendRequestsToggleCallback);
        NativeAccountFriendsToggle.onValueChanged.RemoveListener(OnNativeAccountToggleCallback);
    }

    void OnDestroy()
    {
        FriendsManager.Instance.OnInvite -= OnInvite;
    }

    void Update()
    {
        // Rebuilding every frame keeps the four lists in step with the manager without needing
        // change events. Lists are updated even when their scroll view is hidden.
        UpdateFriendLists();
    }

    // handle friends =========================================================

    void UpdateFriendLists()
    {
        if (!FriendsManager.Instance.IsReady)
        {
            // not ready - bail
            return;
        }

        // Each call brings one tab's element count into line with its data and then refills it.
        foreach (FriendListType type in Enum.GetValues(typeof(FriendListType)))
        {
            UpdateFriendList(type);
        }
    }

    void UpdateFriendList(FriendListType type)
    {
        // Layout must run before FillData. The fill methods index elements 0 to count-1 and rely
        // on this call having created exactly that many.
        LayoutUIElements(type);
        FillData(type);
    }

    void LayoutUIElements(FriendListType type)
    {
        // sizing data
        int index = (int)type;
        // The target size is the manager's entry count for this list type. An unhandled type keeps
        // it at 0, which would remove every element.
        int size = 0;
        switch (type)
        {
            case FriendListType.Friend:
                size += FriendsManager.Instance.FriendList.Count;
                break;
            case FriendListType.Pending:
                size += FriendsManager.Instance.PendingList.Count;
                break;
            case FriendListType.Request:
                size += FriendsManager.Instance.RequestList.Count;
                break;
            case FriendListType.Account:
                size += FriendsManager.Instance.AccountFriendList.Count;
                break;
            default:
                TORBENIADebug.LogError("FriendsListPanelUI.LayoutUIElements - Please handle this friend list type");
                break;
        }

        // current ui elements
        ContentSizeFitter contentSizeFitter = contentParentObjects[index];
        List<FriendListBaseElementUI> elements = _friendsListElements[index];
        GameObject friendsListElementPrefab = friendsListElementPrefabs[index];

        // setup ui for layout
        int current = elements.Count;
        // With 5 entries and 3 elements, offset is 2 and two prefabs are instantiated. With 1
        // entry and 3 elements, the first two elements are destroyed. Equal counts change nothing.
        if (current < size)
        {
            // add missing ui
            int offset = size - current;
            for (int i = 0; i < offset; i++)
            {
                GameObject element = Instantiate(friendsListElementPrefab);
                // GetComponent with the base type finds whichever subclass Awake verified on this
                // prefab.
                FriendListBaseElementUI elementUI = element.GetComponent<FriendListBaseElementUI>();
                elements.Add(elementUI);
                // Passing false keeps the prefab's local layout values under the content object
                // instead of preserving its world position.
                elementUI.transform.SetParent(contentSizeFitter.transform, false);
            }
        }
        else if (current > size)
        {
            // remove left over ui
            int offset = current - size;
            for (int i = 0; i < offset; i++)
            {
                // Destroying from the front is harmless because FillData rewrites every remaining
                // element straight after.
                FriendListBaseElementUI elementUI = elements[0];
                elements.RemoveAt(0);
                Destroy(elementUI.gameObject);
            }
        }
    }

    void FillData(FriendListType type)
    {
        switch (type)
        {
            case FriendListType.Friend:
                FillFriendListData();
                break;
            case FriendListType.Pending:
                FillPendingListData();
                break;
            case FriendListType.Request:
                FillRequestListData();
                break;
            case FriendListType.Account:
                FillAccountFriendListData();
                break;
            default:
                TORBENIADebug.LogError("FriendsListPanelUI.FillData - Please handle this friend list type");
                break;
        }
    }

    void FillFriendListData()
    {
        // make local copies so sorting doesn't affect backed data
        List<FriendData> playingFriends = new List<FriendData>();
        List<FriendData> logginInFriends = new List<FriendData>();

        // check everything to user preferences
        SceneConstants.Environment activeEnvironment = GameSettings.COMM_MANAGER_FRIEND_ENVIRONMENT;

        // split out backed data
        foreach (KeyValuePair<string, FriendData> friend in FriendsManager.Instance.FriendList)
        {
            // A friend who is not Online goes into the second group, whatever their environment.
            if (friend.Value.StatusData.Status != CommConstants.Status.Online)
            {
                logginInFriends.Add(friend.Value);
                continue;
            }

            // if not the correct current friend environment - add to login
            if (friend.Value.StatusData.EnvironmentName != activeEnvironment)
            {
                logginInFriends.Add(friend.Value);
                continue;
            }

            // Only friends who are online in the configured environment count as playing.
            playingFriends.Add(friend.Value);
        }

        // sort for UI
        playingFriends.Sort(FriendData.SortByDisplayName);
        logginInFriends.Sort(FriendData.SortByDisplayName);

        // first fill playing friends
        int current = 0;
        // current runs across both loops, so the second group follows the first. For example, 2
        // playing and 3 other friends fill slots 0-1 and then 2-4. The slot total equals
        // FriendList.Count, which matches the layout size.
        for (int i = 0; i < playingFriends.Count; i++)
        {
            FriendData friend = playingFriends[i];
            FillFriendListDataElement(current, friend);
            current++;
        }

        // next fill all friends that are offline or not in the same environment
        for (int i = 0; i < logginInFriends.Count; i++)
        {
            FriendData friend = logginInFriends[i];
            FillFriendListDataElement(current, friend);
            current++;
        }
    }

    void FillFriendListDataElement(int index, FriendData friend)
    {
        // The cast matches the FriendListElementUI component that Awake required on the Friend
        // prefab.
        FriendListElementUI friendUI = _friendsListElements[(int)FriendListType.Friend][index] as FriendListElementUI;
        // The friend is looked up again by its FriendPlayFabId instead of using the copy it was
        // sorted from.
        FriendData data = FriendsManager.Instance.FriendList[friend.AccountData.FriendPlayFabId]; // get latest
        friendUI.UpdateData(data);
    }

    void FillPendingListData()
    {
        // sort for UI
        List<FriendSummaryData> sortedData = new List<FriendSummaryData>(FriendsManager.Instance.PendingList.Values);
        // Sorting works on a copy of the manager's values, so the manager's collection is left
        // untouched. Index i writes to the i-th element created by LayoutUIElements.
        sortedData.Sort(FriendSummaryData.SortByDisplayName);

        // fill
        for (int i = 0; i < sortedData.Count; i++)
        {
            FillPendingListDataElement(i, sortedData[i]);
        }
    }

    void FillPendingListDataElement(int index, FriendSummaryData friendSummary)
    {
        PendingListElementUI friendUI = _friendsListElements[(int)FriendListType.Pending][index] as PendingListElementUI;
        friendUI.UpdateData(friendSummary);
    }

    void FillRequestListData()
    {
        // sort for UI
        List<FriendSummaryData> sortedData = new List<FriendSummaryData>(FriendsManager.Instance.RequestList.Values);
        // Same copy-then-sort pattern as the pending list. Index i maps straight to the i-th
        // request element.
        sortedData.Sort(FriendSummaryData.SortByDisplayName);

        // fill
        for (int i = 0; i < sortedData.Count; i++)
        {
            FillRequestListDataElement(i, sortedData[i]);
        }
    }

    void FillRequestListDataElement(int index, FriendSummaryData friendSummary)
    {
        RequestsListElementUI friendUI = _friendsListElements[(int)FriendListType.Request][index] as RequestsListElementUI;
        friendUI.UpdateData(friendSummary);
    }

    /// <summary>
    /// AccountFriendList is copied as a whole collection, not through Values as the pending and
    /// request lists are.
    /// </summary>
    void FillAccountFriendListData()
    {
        // sort for UI
        List<FriendSummaryData> sortedData = new List<FriendSummaryData>(FriendsManager.Instance.AccountFriendList);
        sortedData.Sort(FriendSummaryData.SortByDisplayName);

        // fill
        for (int i = 0; i < sortedData.Count; i++)
        {
            FillAccountFriendListDataElement(i, sortedData[i]);
        }
    }

    void FillAccountFriendListDataElement(int index, FriendSummaryData friendSummary)
    {
        AccountFriendListElementUI friendUI = _friendsListElements[(int)FriendListType.Account][index] as AccountFriendListElementUI;
        friendUI.UpdateData(friendSummary);
    }

    // handle UI ==============================================================

    void OnFriendsToggleCallback(bool state)
    {
        // Only the scroll view's visibility changes. The list contents keep updating in Update.
        friendsListViews[(int)FriendListType.Friend].gameObject.SetActive(state);
    }

    void OnPendingFriendsToggleCallback(bool state)
    {
        friendsListViews[(int)FriendListType.Pending].gameObject.SetActive(state);
    }

    void OnFriendRequestsToggleCallback(bool state)
    {
        friendsListViews[(int)FriendListType.Request].gameObject.SetActive(state);
    }

    void OnNativeAccountToggleCallback(bool state)
    {
        friendsListViews[(int)FriendListType.Account].gameObject.SetActive(state);
    }

    // handle invites from code ==============================================================

    public void Invite()
    {
        // Does nothing while the manager is not ready. Otherwise the overlay stays in its wait
        // state until OnInvite reports a result. The field text is sent unchanged.
        if (FriendsManager.Instance.IsReady)
        {
            FriendsResponseUIInstance.Show(true);
            FriendsManager.Instance.InviteFriendByName(inviteField.text);
        }
    }

    // handle ui ==============================================================

    public void HandleInviteTextChanged()
    {
        // The invite button stays disabled whenever the field is empty.
        inviteButton.interactable = !string.IsNullOrEmpty(inviteField.text);
    }

    // callbacks ==============================================================

    void OnInvite(FriendsManager.FriendInviteResultCode resultCode)
    {
        // reset invite field
        if (resultCode == FriendsManager.FriendInviteResultCode.Success)
        {
            inviteField.text = System.String.Empty;
        }

        // Every result code is shown, failures included, but only Success clears the typed name.
        FriendsResponseUIInstance.ShowMessage(resultCode);
    }
}
