/*
 * Drives one inventory slot on the lanyard screen: it shows the item's icon, reports clicks, and
 * supports drag-and-drop swapping. A half-transparent copy of the icon follows the pointer, and
 * the begin, drop and end callbacks let the owning view track which slot is being dragged and swap
 * contents.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TORBENIA.UnityExtensions;
using PlayFab.ClientModels;
using System;

[RequireComponent(typeof(Button))]
public class LanyardInventoryViewItemUI : MonoBehaviour, IDragHandler, IDropHandler, IBeginDragHandler, IEndDragHandler
{
    public Image ContentImage;
    public Image DraggedImage;

    public Action<LanyardInventoryViewItemUI> OnViewItemClick;
    public Action<LanyardInventoryViewItemUI> OnViewItemDragStart;
    public Action<LanyardInventoryViewItemUI> OnViewItemDragEnd;
    public Action<LanyardInventoryViewItemUI> OnViewItemDrop;

    private CanvasGroup _canvasGroup;
    private Button _button;

    private ItemInstance _itemInstance;

    public LanyardInventoryViewUI ParentView
    {
        get;
        set;
    }

    public ItemInstance ItemInstance
    {
        get
        {
            return _itemInstance;
        }
        // Both images share the icon. A null value throws here, because ItemId is read straight
        // away.
        set 
        {
            _itemInstance = value;

            Sprite icon = InventoryHelpers.GetIconForItemById(_itemInstance.ItemId);

            ContentImage.sprite = icon;
            DraggedImage.sprite = icon;
        }
    }
	
    private void Awake()
    {
        this.CheckReferenceSet<Image>(ContentImage);
        this.CheckReferenceSet<Image>(DraggedImage);

        _button = this.CheckComponentExists<Button>();
        // A new event replaces onClick, so any listeners assigned in the inspector are discarded
        // and only OnClick fires.
        _button.onClick = new Button.ButtonClickedEvent();
        _button.onClick.AddListener(OnClick);
        // DraggedImage must carry a CanvasGroup. The ghost copy is drawn at half alpha.
        _canvasGroup = DraggedImage.GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0.5f;
        DraggedImage.gameObject.SetActive(false);
    }
	
    private void Update()
    {
        // Forces unit scale every frame, undoing any scale applied from outside, for example by
        // layout or reparenting.
        transform.localScale = Vector3.one;
    }
	
    private void OnClick()
    {
        if (PlayerAPI.Instance.SkinnedMeshCombiner.IsRebuildingCharacter)
        {
            TORBENIADebug.LogWarning("LanyardInventoryViewItemUI.OnClick - We are currently rebuilding character, ignoring item click - if this happens character building is taking too long and should be looked into.");
            return;
        }
		
        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        if (OnViewItemClick != null)
        {
            OnViewItemClick(this);
        }
    }

    #region Position Swapping
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (OnViewItemDragStart != null)
        {
            OnViewItemDragStart(this);
        }

        // Moving the ghost under the grid and making it the last sibling draws it above every
        // other slot.
        DraggedImage.transform.SetParent(transform.parent);
        DraggedImage.transform.SetAsLastSibling();
        DraggedImage.transform.position = ContentImage.transform.position;
        DraggedImage.gameObject.SetActive(true);

        // The ghost stops blocking raycasts, so the slot under the pointer, not the ghost,
        // receives OnDrop.
        _canvasGroup.blocksRaycasts = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        DraggedImage.transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _canvasGroup.blocksRaycasts = true;

        DraggedImage.gameObject.SetActive(false);
        DraggedImage.transform.SetParent(ContentImage.transform.parent);
        DraggedImage.transform.SetAsLastSibling();
        DraggedImage.transform.position = ContentImage.transform.position;

        // pointerDrag is the object the drag began on, which is this slot. Unity calls OnDrop
        // before OnEndDrag, and a successful drop clears ViewItemBeingDragged, so
        // OnViewItemDragEnd fires only when no drop took place.
        LanyardInventoryViewItemUI target = eventData.pointerDrag.GetComponent<LanyardInventoryViewItemUI>();

        if (target == null || target == ParentView.ViewItemBeingDragged)
        {
            if (OnViewItemDragEnd != null)
            {
                OnViewItemDragEnd(this);
            }
        }
    }

    /// <summary>
    /// Runs on the slot under the pointer when the drag is released.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        // If ViewItemBeingDragged is null we didn't drag this in the first place so return (e.g no position change)
        if (ParentView.ViewItemBeingDragged == null)
        {
            return;
        }

        if (OnViewItemDrop != null)
        {
            OnViewItemDrop(this);
        }
    }
    #endregion
}
