/*
 * Controls one interaction bubble drawn on a world-space canvas. Init picks the bubble sprites by
 * interaction type and shows the bubble only when its scene is the shard's destination scene.
 * While the canvas is on, each frame the bubble copies the active camera's rotation and scales
 * with distance. AirportManager's binoculars camera replaces the default camera through
 * UpdateOhdFacingCamera.
 */
using UnityEngine;
using UnityEngine.UI;

public class MetaInteractionOHD : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Alpha of the canvas group while the button is not interactable.
    /// </summary>
    private const float ALPHA_ON_NOT_INTERACTABLE = 0.6f;
    /// <summary>
    /// Camera distance at which the bubble keeps its initial scale.
    /// </summary>
    private const float OHD_SCALE_SWEET_SPOT = 45f;

    public enum OHDType
    {
        None,
        SingleClick,
        MultiClick,
        MiniGame,
        Repair,
        MultiClickFlipped
    };
    
    #endregion

    #region Properties

    /// <summary>
    /// True only when the bubble's scene matches the scene ShardManager is heading to.
    /// </summary>
    public bool IsInCurrentRoom { get { return IncludedScene == ShardManager.Instance.DestinationScene; } }
    public bool IsInteractable { get { return BubbleButton.interactable; } }
    
    public Sprite RepairBubbleImage;
    public Sprite MinigameBubbleImage;
    public Sprite MultiClickBubbleImage;
    public Sprite SingleClickBubbleImage;
    public Sprite BlackAndWhiteBubbleImage;
    public Sprite MultiClickFlippedBubbleImage;
    
    public Sprite RepairBubbleFillImage;
    public Sprite MinigameBubbleFillImage;
    public Sprite MultiClickBubbleFillImage;
    public Sprite SingleClickBubbleFillImage;
    public Sprite MultiClickFlippedBubbleFillImage;

    public Sprite RepairBubbleFrameImage;
    public Sprite MinigameBubbleFrameImage;
    public Sprite MultiClickBubbleFrameImage;
    public Sprite SingleClickBubbleFrameImage;
    public Sprite MultiClickFlippedBubbleFrameImage;

    public Button BubbleButton;
    public Image FillMeterImage;
    public Image FrameOverlayImage;
    public Image InteractionIconImage;
    public SceneConstants.Scene IncludedScene;
    
    private Animator _animator;
    private Vector3 _initialScale;
    private Camera _activeCamera;
    private Canvas _canvasInstance;
    private CanvasGroup _canvasGroup;
    private Image _bubbleButtonImage;

    #endregion

    #region MonoBehaviours

    public void Awake()
    {
        // Default camera until AirportManager supplies one.
        _activeCamera = Camera.main;
        _animator = GetComponent<Animator>();
        _initialScale = transform.localScale;
        _canvasInstance = GetComponent<Canvas>();
        _bubbleButtonImage = BubbleButton.GetComponent<Image>();
    }
    
    public void OnEnable()
    {
        ShardManager.OnRoomActivated += OnRoomActivated;
        // Looked up again on each enable. SetInteractable writes its alpha.
        _canvasGroup = GetComponentInChildren<CanvasGroup>();
    }
    
    public void OnDisable()
    {
        ShardManager.OnRoomActivated -= OnRoomActivated;
    }

    public void Update()
    {
        UpdateCameraFacing();
    }
    
    #endregion

    #region Public API

    /// <summary>
    /// Reads the camera from AirportManager, which may be null. UpdateCameraFacing then falls back
    /// to Camera.main.
    /// </summary>
    public void UpdateOhdFacingCamera()
    {
        _activeCamera = AirportManager.Instance.MetaInteractionActiveCamera;
        _canvasInstance.worldCamera = _activeCamera;
        UpdateCameraFacing();
    }

    /// <summary>
    /// The fill meter starts empty on each Init. A bubble for another scene is hidden, and its
    /// sprites are left unchanged.
    /// </summary>
    public void Init( OHDType ohdType, Sprite interactionImage = null )
    {
        if (ShouldShowBubble())
        {
            FillMeterImage.fillAmount = 0f;

            SetImage(interactionImage);
            SetBubbleType(ohdType);
            Show(true);
        }
        else
        {
            Show(false);
        }
    }
    
    private void SetBubbleType( OHDType ohdType )
    {
        switch ( ohdType )
        {
            case OHDType.SingleClick:
                FillMeterImage.sprite = SingleClickBubbleFillImage;
                _bubbleButtonImage.sprite = SingleClickBubbleImage;
                FrameOverlayImage.sprite = SingleClickBubbleFrameImage;
                break;            
            case OHDType.MultiClick:
                FillMeterImage.sprite = MultiClickBubbleFillImage;
                _bubbleButtonImage.sprite = MultiClickBubbleImage;
                FrameOverlayImage.sprite = MultiClickBubbleFrameImage;
                break;
            case OHDType.Repair:
                FillMeterImage.sprite = RepairBubbleFillImage;
                _bubbleButtonImage.sprite = RepairBubbleImage;
                FrameOverlayImage.sprite = RepairBubbleFrameImage;
                break;
            case OHDType.MiniGame:
                FillMeterImage.sprite = MinigameBubbleFillImage;
                _bubbleButtonImage.sprite = MinigameBubbleImage;
                FrameOverlayImage.sprite = MinigameBubbleFrameImage;
                break;
            case OHDType.MultiClickFlipped:
                FillMeterImage.sprite = MultiClickFlippedBubbleFillImage;
                _bubbleButtonImage.sprite = MultiClickFlippedBubbleImage;
                FrameOverlayImage.sprite = MultiClickFlippedBubbleFrameImage;
                break;
            // Any other type, including None, gets the black and white bubble with the
            // single-click frame, and the fill sprite is not changed.
            default:
                TORBENIADebug.LogWarning( string.Format( "MetaInteractionOHD.SetBubbleType() - Not handling bubble type: {0}.", ohdType ) );
                _bubbleButtonImage.sprite = BlackAndWhiteBubbleImage;
                FrameOverlayImage.sprite = SingleClickBubbleFrameImage;
                break;
        }
    }
    
    /// <summary>
    /// Showing an already visible bubble plays the sound but returns early, so its interactable
    /// state and alpha stay as they were. Hiding also turns off the animator.
    /// </summary>
    public void Show( bool state )
    {
        UpdateOhdFacingCamera();
        
        _animator.enabled = state;
        
        if ( state ) 
        {
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget( SoundNames.AA_Vehicles_Thought_Bubble.ToString(), transform );
            
            if ( _canvasInstance.enabled )
            {
                return;
            }
            
            SetInteractable( true );
		}

        _canvasInstance.enabled = state;
	}

    public void SetInteractable( bool state )
    {
        BubbleButton.interactable = state;      
        _canvasGroup.alpha = state ? 1 : ALPHA_ON_NOT_INTERACTABLE;
    }

    #endregion
    
    #region Local Helpers

    /// <summary>
    /// Hidden bubbles skip the work. For example, at a distance of 90 the scale is twice the
    /// initial scale, and at 22.5 it is half.
    /// </summary>
    private void UpdateCameraFacing()
    {
        if ( !_canvasInstance.enabled )
        {
            return;
        }
        
        if ( _activeCamera == null )
        {
            _activeCamera = Camera.main;
        }
        transform.rotation = _activeCamera.transform.rotation;
            
        float distanceToCamera = Vector3.Distance( transform.position, _activeCamera.transform.position );
        transform.localScale = _initialScale * ( distanceToCamera / OHD_SCALE_SWEET_SPOT );
    }

    /// <summary>
    /// Only hides bubbles. Bubbles for the newly active scene are not shown here.
    /// </summary>
    private void OnRoomActivated()
    {
        if ( !ShouldShowBubble() )
        {
            Show( false );
        }
    }
    
    private void SetImage( Sprite interactionImage )
    {
        InteractionIconImage.sprite = interactionImage;
    }

    /// <summary>
    /// Reads transform.parent.name for the log line, so the bubble needs a parent.
    /// </summary>
    public bool ShouldShowBubble()
    {        
        bool result = IsInCurrentRoom;

		TORBENIADebug.Log(transform.parent.name + " should show bubble " + result + " in " + ShardManager.Instance.DestinationScene);
        return  result;
    }

    #endregion
}
