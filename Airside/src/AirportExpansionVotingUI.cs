/*
 * Runs the airport expansion voting panel, which sits on the same object as an
 * AirportExpansionVotingManager. Callers move the view through Loading, InProgress, Completed or
 * Closed using the SetStateTo methods. Each switch restarts a fade timer that Update uses to
 * cross-fade the four state panels, while the exit button fades on its own timer. Input flows the
 * other way: option cards call Purchase or Contribute, which forward to the manager. The look-at
 * trigger and exit button move the camera to and from a fixed view while toggling player movement.
 */
using System;
using System.Collections.Generic;
using TORBENIA.UnityExtensions;
using UnityEngine;

[RequireComponent(typeof(AirportExpansionVotingManager))]
public class AirportExpansionVotingUI : MonoBehaviour
{
	#region Layout
	
	/// <summary>
	/// Horizontal spread of the option cards, indexed by how many are shown minus one: one card
	/// sits at 0, two at -150 and 150, three at -250, 0 and 250.
	/// </summary>
	private readonly int[] AIRPORT_EXPANSOIN_VOTING_OPTIONS_X_OFFSETS = new int[3] {0, 150, 250 };
	
	#endregion Layout

	public enum VotingUIState
    {
        Loading,
        InProgress,
        Completed,
        Closed
    }

    public Transform lookAtTransform;
    public CanvasGroup lookAtTrigger;
    public CanvasGroup votingLoadingUIElement;
    public CanvasGroup votingInProgressUIElement;
    public CanvasGroup votingCompletedUIElement;
    public CanvasGroup votingClosedUIElement;
    public float fadeOverAnimationTime = 1.0f;

    public CanvasGroup exitVotingButton;

    private List<AirportExpansionVotingOptionUI> _votingInProgressOptions;
    private AirportExpansionVotingCompletedUI _votingCompleted;
    private CameraManager _cameraManager;

    private VotingUIState _uiState;
    private bool _exitButtonState;
    private float _uiElementsFadeOverTimer;
    private float _exitButtonFadeOverTimer;

    private AirportExpansionVotingManager _manager;

    void Awake()
    {
        this.CheckReferenceSet(votingLoadingUIElement);
        this.CheckReferenceSet(votingInProgressUIElement);
        this.CheckReferenceSet(votingCompletedUIElement);
        this.CheckReferenceSet(votingClosedUIElement);
        this.CheckReferenceSet(exitVotingButton);
        this.CheckReferenceSet(lookAtTransform);
        this.CheckReferenceSet(lookAtTrigger);

        _manager = this.CheckComponentExists<AirportExpansionVotingManager>();

        // Camera.main must carry a CameraManager, or Awake throws, since the look-at and exit
        // handlers call into it.
        _cameraManager = Camera.main.GetComponent<CameraManager>();
        if (_cameraManager == null)
        {
            throw new System.Exception(string.Format("AirportExpansionVotingUI.Awake: Camera Manager script not found"));
        }

        _uiElementsFadeOverTimer = 0;
        _exitButtonFadeOverTimer = 0;
        _uiState = VotingUIState.Loading;
        _exitButtonState = false;
    }

    void Start()
    {
        _votingInProgressOptions = new List<AirportExpansionVotingOptionUI>();
        // GetComponentsInChildren without includeInactive skips inactive objects, so every option
        // card must be active at Start for the count to match the manager's expected number.
        _votingInProgressOptions.AddRange(votingInProgressUIElement.GetComponentsInChildren<AirportExpansionVotingOptionUI>());
        
        if (_votingInProgressOptions.Count != AirportExpansionVotingManager.AIRPORT_EXPANSION_VOTING_IN_PROGRESS_NUMBER_OPTION)
        {
            throw new System.Exception(
                string.Format(
                    "AirportExpansionVotingUI.Start: Error in voting setup - expected {0} option(s), found {1} option(s)",
                    AirportExpansionVotingManager.AIRPORT_EXPANSION_VOTING_IN_PROGRESS_NUMBER_OPTION,
                    votingInProgressUIElement.transform.childCount
                )
            );
        }

        _votingCompleted = GetComponentInChildren<AirportExpansionVotingCompletedUI>();
        if (_votingCompleted == null)
        {
            throw new System.Exception(
                string.Format("AirportExpansionVotingUI.Start: Error in voting setup, could not find Voting Completed UI child component")
            );
        }

        // Start snaps to the Loading panel at full alpha with the other panels hidden, and hides
        // the exit button, so later fades begin from a known state.
        ToggleUIElements(true, false, false, false);
        ToggleExitButton(false);

        lookAtTrigger.interactable = true;
        lookAtTrigger.blocksRaycasts = true;

        // The trigger accepts clicks and the exit button does not until the player enters the
        // look-at view.
        exitVotingButton.interactable = false;
    }

    // Update is called once per frame
    void Update()
    {
        UpdateUIElements();
        UpdateExitButton();
    }

    public VotingUIState State
    {
        get { return _uiState; }
        // Every state assignment, even to the current state, restarts the fade from the full
        // fadeOverAnimationTime.
        private set
        {
            _uiState = value;
            _uiElementsFadeOverTimer = fadeOverAnimationTime;
        }
    }


    public void SetStateToLoading()
    {
        this.State = VotingUIState.Loading;
    }

    public void SetStateToInProgress(System.Collections.Generic.List<AirportExpansionVotingType> activeVotes)
    {
        // The state is set before the refresh, so the cards are filled in while the panel begins
        // fading in.
        this.State = VotingUIState.InProgress;
        RefreshInProgressView(activeVotes);
    }

    public void SetStateToCompleted(AirportExpansionVotingType completedVote)
    {
        this.State = VotingUIState.Completed;
        RefreshCompletedView(completedVote);
    }

    public void SetStateToClosed()
    {
        this.State = VotingUIState.Closed;
    }


    #region Events Handling

    public void Purchase()
    {
		// Each purchase requests 10 from the manager; each contribution adds 1 to the option named
		// on the pressing card.
		_manager.PurchaseCurrency(10);
    }

    public void Contribute(AirportExpansionVotingOptionUI optionUI)
    {
		_manager.ContributeOnVotingOption(optionUI.VotingOption, 1);
    }

    public void RefreshInProgressView(List<AirportExpansionVotingType> activeVotingOptions)
    {
		int optionIndex = 0;
		// Cards beyond the number of active options, or beyond the manager's limit, are hidden.
		// For example, with two active options and three cards, the first two are shown and the
		// third is hidden.
		int numberOfOptionToShow = Mathf.Min(AirportExpansionVotingManager.AIRPORT_EXPANSION_VOTING_IN_PROGRESS_NUMBER_OPTION, activeVotingOptions.Count);
		foreach (var optionUI in _votingInProgressOptions)
        {
			if (optionIndex < numberOfOptionToShow)
			{
				optionUI.gameObject.SetActive(true);
				RectTransform rectTransform = optionUI.GetComponent<RectTransform>();
				// With three cards the middle one keeps xPos 0; only x changes, and y and z are
				// kept from the current local position.
				int xOffset = AIRPORT_EXPANSOIN_VOTING_OPTIONS_X_OFFSETS[numberOfOptionToShow - 1];
				float xPos = 0;
				
				switch(numberOfOptionToShow)
				{					
					case 3:
					{
						if (optionIndex == 0)
						{
							xPos = -xOffset;
						}
						else if (optionIndex == 2)
						{
							xPos = xOffset;
						}
						
						rectTransform.localPosition = new Vector3(xPos, rectTransform.localPosition.y, rectTransform.localPosition.z);
					}
					break;
					
					case 2:
					{						
						if (optionIndex == 0)
						{
							xPos = -xOffset;
						}
						else if (optionIndex == 1)
						{
							xPos = xOffset;
						}
						
						rectTransform.localPosition = new Vector3(xPos, rectTransform.localPosition.y, rectTransform.localPosition.z);
					}
					break;
					
					case 1:
						rectTransform.localPosition = new Vector3(xPos, rectTransform.localPosition.y, rectTransform.localPosition.z);
						break;
				}
				
				//Configure UI
				optionUI.VotingOption = activeVotingOptions[optionIndex].VotingOptionName.Trim();
				optionUI.Progress = activeVotingOptions[optionIndex].percentageCompleted;
			
				// The button is chosen from the balance at refresh time; the card's own handlers
				// swap it again if the balance changes before a press.
				if (PlayerDataManager.Instance.AirportPoints > 0)
				{
					optionUI.EnableButton(AirportExpansionVotingOptionUI.VotingOptionButton.Contribute);
				}
				else
				{
					optionUI.EnableButton(AirportExpansionVotingOptionUI.VotingOptionButton.Purchase);
				}
			}
			else
			{
				optionUI.gameObject.SetActive(false);
			}
			
			optionIndex++;
        }
    }

    public void RefreshCompletedView(AirportExpansionVotingType completedVotingOption)
    {
        // The completed panel receives the trimmed name and the seconds left until activation.
        _votingCompleted.VotingOption = completedVotingOption.VotingOptionName.Trim();
        _votingCompleted.Timer = completedVotingOption.timeLeftToActivateInSeconds;
    }

    public void OnTimerExpired()
    {
        _manager.RecheckActiveVotingOptions();
    }

    public void OnLookAtTriggerPressed()
    {
        // Entering the look-at view disables the trigger, starts fading the exit button in and
        // makes it clickable. OnExitButtonPressed undoes each of these steps and restores the
        // follow camera.
        lookAtTrigger.interactable = false;
        lookAtTrigger.blocksRaycasts = false;

        _exitButtonState = true;
        _exitButtonFadeOverTimer = fadeOverAnimationTime;
        exitVotingButton.interactable = true;

        // Movement is toggled with false as the first argument before the camera goes to
        // lookAtTransform; the exit path passes true.
        PlayerAPI.Instance.PlayerMovement.ToggleMovement(false, true, true);
        _cameraManager.SwitchToGoToTransformMode(lookAtTransform);
    }

    public void OnExitButtonPressed()
    {
        lookAtTrigger.interactable = true;
        lookAtTrigger.blocksRaycasts = true;

        _exitButtonState = false;
        _exitButtonFadeOverTimer = fadeOverAnimationTime;
        exitVotingButton.interactable = false;

        PlayerAPI.Instance.PlayerMovement.ToggleMovement(true, true, true);
        _cameraManager.SwitchToFollowPlayerMode();
    }
    #endregion

    #region UI Utility Functions   

    void ToggleCanvasGroup(CanvasGroup canvasGroup, bool toggle)
    {
        // Snaps at once: alpha is set to 0 or 1 and the object is activated or deactivated in the
        // same step, with no fade.
        canvasGroup.alpha = (toggle) ? 1.0f : 0.0f;
        canvasGroup.gameObject.SetActive(toggle);
    }

    /// <summary>
    /// Alpha only moves toward its target. An active group's alpha is raised to activeAlpha but
    /// never lowered, and an inactive group's is lowered to inactiveAlpha but never raised, so a
    /// panel that is already fully visible stays so.
    /// </summary>
    void FadeCanvasGroup(CanvasGroup canvasGroup, bool fadeInOut, float activeAlpha, float inactiveAlpha)
    {
        if (fadeInOut)
        {
            //activeCondition
            if (!canvasGroup.gameObject.GetActive())
            {
                canvasGroup.gameObject.SetActive(true);
            }

            if (activeAlpha > canvasGroup.alpha)
            {
                canvasGroup.alpha = activeAlpha;
            }
        }
        else
        {
            //inactive condition
            if (inactiveAlpha < canvasGroup.alpha)
            {
                canvasGroup.alpha = inactiveAlpha;
            }

            // At 0.05 or below, the group is forced to 0 and deactivated, so a faded-out panel
            // stops rendering instead of lingering near zero alpha.
            if (canvasGroup.alpha <= 0.05f)
            {
                canvasGroup.alpha = 0.0f;
                canvasGroup.gameObject.SetActive(false);
            }
        }
    }

    void ToggleUIElements(bool loadingToggle, bool inProgressToggle, bool completedToggle, bool closedToggle)
    {
        ToggleCanvasGroup(votingLoadingUIElement, loadingToggle);
        ToggleCanvasGroup(votingInProgressUIElement, inProgressToggle);
        ToggleCanvasGroup(votingCompletedUIElement, completedToggle);
        ToggleCanvasGroup(votingClosedUIElement, closedToggle);
    }

    void FadeUIElements(bool loadingFadeInOut, bool inProgressFadeInOut, bool completedFadeInOut, bool closedFadeInOut)
    {
        // Both alphas come from the shared timer. With fadeOverAnimationTime 1 and 0.25 left, the
        // incoming panel gets 0.75 and the outgoing panels get 0.25.
        float activeAlpha = (fadeOverAnimationTime - _uiElementsFadeOverTimer) / fadeOverAnimationTime;
        float inactiveAlpha = _uiElementsFadeOverTimer / fadeOverAnimationTime;

        FadeCanvasGroup(votingLoadingUIElement, loadingFadeInOut, activeAlpha, inactiveAlpha);
        FadeCanvasGroup(votingInProgressUIElement, inProgressFadeInOut, activeAlpha, inactiveAlpha);
        FadeCanvasGroup(votingCompletedUIElement, completedFadeInOut, activeAlpha, inactiveAlpha);
        FadeCanvasGroup(votingClosedUIElement, closedFadeInOut, activeAlpha, inactiveAlpha);
    }

    void ToggleExitButton(bool toggle)
    {
        ToggleCanvasGroup(exitVotingButton, toggle);
    }

    void FadeExitButton(bool fadeInOut)
    {
        float activeAlpha = (fadeOverAnimationTime - _exitButtonFadeOverTimer) / fadeOverAnimationTime;
        float inactiveAlpha = _exitButtonFadeOverTimer / fadeOverAnimationTime;

        FadeCanvasGroup(exitVotingButton, fadeInOut, activeAlpha, inactiveAlpha);
    }


    void UpdateUIElements()
    {
        // The clamp keeps the timer between 0 and fadeOverAnimationTime, so the derived alphas
        // stay within 0..1.
        _uiElementsFadeOverTimer = Mathf.Clamp(_uiElementsFadeOverTimer, 0, fadeOverAnimationTime);

        // Fades run only while the timer is positive; the last step lands on zero, so panels end at
        // full alpha or are deactivated.
        if (_uiElementsFadeOverTimer > 0)
        {
            // The timer is decremented before fading, so the first frame after a state change
            // already moves alpha by Time.deltaTime / fadeOverAnimationTime.
            _uiElementsFadeOverTimer = Mathf.Max(0, _uiElementsFadeOverTimer - Time.deltaTime);

            // Only the panel matching _uiState fades in; the other three fade out.
            switch (_uiState)
            {
                case VotingUIState.Loading:
                    {
                        FadeUIElements(true, false, false, false);
                    }
                    break;

                case VotingUIState.InProgress:
                    {
                        FadeUIElements(false, true, false, false);
                    }
                    break;

                case VotingUIState.Completed:
                    {
                        FadeUIElements(false, false, true, false);
                    }
                    break;

                case VotingUIState.Closed:
                    {
                        FadeUIElements(false, false, false, true);
                    }
                    break;

                default: TORBENIADebug.LogError("AirportExpansionVotingUI.AnimateStateChange: Unhandled state, please handle."); break;
            }
        }
    }

    void UpdateExitButton()
    {
        _exitButtonFadeOverTimer = Mathf.Clamp(_exitButtonFadeOverTimer, 0, fadeOverAnimationTime);

        // The exit button runs on its own timer, so it can fade while the panels are mid-fade or
        // idle; _exitButtonState picks fade in or fade out.
        if (_exitButtonFadeOverTimer > 0)
        {
            _exitButtonFadeOverTimer = Mathf.Max(0, _exitButtonFadeOverTimer - Time.deltaTime);
            FadeExitButton(_exitButtonState);
        }
    }   

    #endregion
}
