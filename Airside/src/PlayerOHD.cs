/*
 * Places an overhead display above a networked character and drives its name plate, chat bubbles
 * and store bubble. Awake instantiates the UI prefab as a child and lifts it to the top of the
 * character's renderer or collider bounds. Each LateUpdate turns it to match the camera and runs a
 * hold-then-fade timer for the latest chat text or image. Chat and store-bubble actions send an
 * RPC to the other clients and apply locally, so every copy of the character shows the same
 * bubble.
 */
using System;
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

public class PlayerOHD : MonoBehaviour
{
    #region Consts
    private const string STORE_BUBBLE_STATE_RPC = "StoreBubbleState";
    #endregion

    #region Declarations
    /// <summary>
    /// Seconds of fading that follow the ChatFadeWaitTime hold.
    /// </summary>
    public float ChatFadeOutTime = 1.5f;
    public float ChatFadeWaitTime = 5f;
    /// <summary>
    /// Added on top of the bounds height found by CalculateOHDTextYOffset.
    /// </summary>
    public Vector3 OHDPositionOffset = new Vector3(0, 0.5f, 0);
    public float InitialAlpha = 0.75f;

    public Color MyPlayerNameTextColor = Color.red;
    public Color DefaultPlayerNameTextColor = Color.black;
    public PlayerOHDUI PlayerOHDCanvasPrefab;
    #endregion

    #region Variables
    private PhotonView _view;
    /// <summary>
    /// The wait timer runs down first and the fade timer second; see UpdateOHDText.
    /// </summary>
    private float _currentFadeOutTime;
    private float _currentFadeWaitTime;
    private Transform _cameraTransform;
    private Vector3 _boundsYOffsetPosition;

    public PlayerOHDUI PlayerOhdui { get; private set; }
    #endregion

    #region Unity Lifecycle
    private void Awake()
    {

        // May be null here; SetCamera retries on every LateUpdate.
        _cameraTransform = Camera.main != null ? Camera.main.transform : null;
        this.CheckReferenceSet(PlayerOHDCanvasPrefab);

        _view = this.CheckComponentExists<PhotonView>();

        PlayerOhdui = Instantiate(PlayerOHDCanvasPrefab);
        // Passing false keeps the prefab's local layout under the character.
        PlayerOhdui.transform.SetParent(transform, false);
        PlayerOhdui.transform.localPosition = Vector3.zero;

        // Must run before the next line, which reads _boundsYOffsetPosition.
        CalculateOHDTextYOffset();

        PlayerOhdui.transform.localPosition = _boundsYOffsetPosition + OHDPositionOffset;
    }

    private void Start()
    {
        // Both timers start at 0, so the first frames run them out and then hide both bubbles.
        PlayerOhdui.ChatMessageCanvasGroup.gameObject.SetActive(false);
        _currentFadeOutTime = 0f;
        _currentFadeWaitTime = 0f;
    }

    private void OnEnable()
    {
        // Refreshed on every enable, so name, colour and size follow the current scene and account
        // data.
        SetPlayerName();
    }

    private void LateUpdate()
    {
        // The camera is fetched first because UpdateOHDText reads its rotation.
        SetCamera();
        UpdateOHDText();
    }

    #endregion

    #region UI Methods
    private void CalculateOHDTextYOffset()
    {
        var renderer = GetComponentInChildren<Renderer>();
        var collider = GetComponentInChildren<Collider>();

        // Throws when neither component exists, since no height can be found.
        if (renderer == null && collider == null)
        {
            throw new Exception("Player OHD cannot position OHD without parent object having a renderer and/or collider component available.");
        }

        // Top of the bounds as a local height: the bounds centre in the renderer's local space
        // plus the half-height. For example, a centre at local y 1 with extents 0.9 gives 1.9. The
        // taller of renderer and collider wins.
        var rendererYOffset = renderer == null ?
            0 :
            renderer.transform.InverseTransformPoint(renderer.bounds.center).y + renderer.bounds.extents.y;
        var colliderYOffset = collider == null ?
            0 :
            collider.transform.InverseTransformPoint(collider.bounds.center).y + collider.bounds.extents.y;

        _boundsYOffsetPosition = new Vector3(0, Mathf.Max(rendererYOffset, colliderYOffset), 0);
    }

    private void UpdateOHDText()
    {
        // Copying the camera rotation keeps the display facing the screen.
        PlayerOhdui.transform.rotation = _cameraTransform.rotation;

        // First phase: holds InitialAlpha while the wait timer counts down.
        if (_currentFadeWaitTime >= 0)
        {
            _currentFadeWaitTime -= Time.deltaTime;
            PlayerOhdui.ChatMessageCanvasGroup.alpha = PlayerOhdui.ChatMessageImageCanvasGroup.alpha = InitialAlpha;
        }
        else if (_currentFadeOutTime >= 0)
        {
            _currentFadeOutTime -= Time.deltaTime;
            // Second phase: alpha is the remaining fraction, capped at InitialAlpha. With 1.5 s
            // and 0.75, it stays 0.75 until 1.125 s remain, then falls linearly to 0.
            PlayerOhdui.ChatMessageCanvasGroup.alpha = PlayerOhdui.ChatMessageImageCanvasGroup.alpha = Mathf.Min(InitialAlpha, _currentFadeOutTime /ChatFadeOutTime);
        }
        else
        {
            // Third phase: hides both bubbles once both timers are negative.
            PlayerOhdui.ChatMessageCanvasGroup.gameObject.SetActive(false);
            PlayerOhdui.ChatMessageImageCanvasGroup.gameObject.SetActive(false);
        }
    }

    private void SetCamera()
    {
        if (_cameraTransform == null)
        {
            _cameraTransform = Camera.main.transform;
        }
    }

    //Sets values only on instance
    private void SetLocalText(string text)
    {
        // Text and image bubbles share the timers, so showing one hides the other and restarts the
        // hold and fade.
        PlayerOhdui.ChatMessageImageCanvasGroup.gameObject.SetActive(false);
        PlayerOhdui.ChatMessageCanvasGroup.gameObject.SetActive(true);
        PlayerOhdui.ChatMessageCanvasGroup.alpha = InitialAlpha;
        
        PlayerOhdui.ChatMessageText.text = text;
        _currentFadeOutTime = ChatFadeOutTime;
        _currentFadeWaitTime = ChatFadeWaitTime;
    }

    private void SetLocalImage(Sprite image)
    {
        PlayerOhdui.ChatMessageCanvasGroup.gameObject.SetActive(false);
        PlayerOhdui.ChatMessageImageCanvasGroup.gameObject.SetActive(true);
        PlayerOhdui.ChatMessageImageCanvasGroup.alpha = InitialAlpha;

        PlayerOhdui.ChatMessageImage.sprite = image;
        _currentFadeOutTime = ChatFadeOutTime;
        _currentFadeWaitTime = ChatFadeWaitTime;
    }

    public void SetPlayerName()
    {
        bool isMyPlayer = false;
        string playerName;
        bool playerApproved;

        // The own avatar reads local account data; remote avatars read SharedNetworkData.
        if (GetComponent<PhotonView>().isMine)
        {
            isMyPlayer = true;
            playerName = PlayerDataManager.Instance.DisplayName;
            // The own plate counts as approved only when the approval status equals test_user.
            playerApproved = (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == TORBENIA.Airside.CommonCode.ApprovalStatus.test_user);
        }
        else
        {
            var sharedNetworkData = GetComponent<SharedNetworkData>();
            playerName = sharedNetworkData.UserName;
            playerApproved = sharedNetworkData.ShowNamePlate;
        }

        // The plate is hidden when the name is empty, the scene is a minigame, or the player is
        // not approved.
        if (string.IsNullOrEmpty(playerName) || SceneConstants.IsMinigameScene(ShardManager.Instance.DestinationScene) || !playerApproved)
        {
            PlayerOhdui.PlayerNameCanvasGroup.gameObject.SetActive(false);
        }
        else
        {
            PlayerOhdui.PlayerNameText.color = (isMyPlayer ? MyPlayerNameTextColor : DefaultPlayerNameTextColor);
            PlayerOhdui.PlayerNameText.text = playerName;
            PlayerOhdui.PlayerNameCanvasGroup.gameObject.SetActive(true);
            PlayerOhdui.PlayerNameCanvasGroup.alpha = InitialAlpha;
            var rectTransform = PlayerOhdui.PlayerNameCanvasGroup.GetComponent<RectTransform>();
            rectTransform.sizeDelta = SceneConstants.PlayerOHDSizeForRoom(ShardManager.Instance.DestinationScene);
            // Font size is the plate height rounded down, so 32.7 gives 32.
            PlayerOhdui.PlayerNameText.fontSize = Mathf.FloorToInt(rectTransform.sizeDelta.y);
        }
    }
    #endregion

    #region Public Interface Methods
    public void BroadcastChatMessage(string message)
    {
        // Others get the message by RPC; this client shows it directly, then logs an analytics
        // event.
        _view.RPC("ReceiveChatMessage", PhotonTargets.Others, new object[] { message });
        SetLocalText(message);
        AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.SendPhraseChatMessage, null);
    }

    public void SetStoreBubbleState(bool state, string itemId)
    {
        // Same pattern: RPC to the others, then apply on this client.
        _view.RPC(STORE_BUBBLE_STATE_RPC, PhotonTargets.Others, state, itemId);
        StoreBubbleState(state, itemId);
    }

    public void ShowLocalOHD(Sprite image)
    {
        SetLocalImage(image);
    }

    public void ShowLocalOHD(string text)
    {
        SetLocalText(text);
    }
    #endregion

    #region Logic Methods

    [PunRPC]
    private void ReceiveChatMessage(string message)
    {
        SetLocalText(message);
    }

    [PunRPC]
    private void StoreBubbleState(bool state, string itemId)
    {
        // The icon is looked up only when showing; hiding leaves the old sprite in place.
        PlayerOhdui.StoreBubbleImage.gameObject.SetActive(state);
        if (state)
        {
            PlayerOhdui.StoreBubbleOverlayImage.sprite = InventoryHelpers.GetIconForItemById(itemId);
        }
    }

    #endregion
}
