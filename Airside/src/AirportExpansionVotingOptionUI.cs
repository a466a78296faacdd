/*
 * Drives one voting option card: it shows the option's name, image and progress fill, and exposes
 * one of two buttons. Presses go to the AirportExpansionVotingUI found among its parents, after
 * the player's AirportPoints are checked again. If the shown button no longer matches the balance,
 * the card swaps to the other button instead of acting.
 */
using UnityEngine;
using TORBENIA.UnityExtensions;
using UnityEngine.UI;

public class AirportExpansionVotingOptionUI : MonoBehaviour
{
	public enum VotingOptionButton
	{
		Purchase,
		Contribute
	}
	
    public Image progressBarForegroundImage;
    public Image votingOptionImage;
    public Text votingOptionName;

    public Button purchaseButton;
    public Button contributeButton;

    private AirportExpansionVotingUI _votingUI;

	void Awake()
    {
        this.CheckReferenceSet(progressBarForegroundImage);
        this.CheckReferenceSet(votingOptionImage);
        this.CheckReferenceSet(votingOptionName);
        this.CheckReferenceSet(purchaseButton);
        this.CheckReferenceSet(contributeButton);

        _votingUI = GetComponentInParent<AirportExpansionVotingUI>();
        if (_votingUI == null)
        {
            TORBENIADebug.LogError("AirportExpansionVotingOptionUI.Awake: Unable to find AirportExpansionVotingUI component in parent.");
        }

        // Cards start out showing Contribute until RefreshInProgressView picks the button from the
        // player's points.
        EnableButton(VotingOptionButton.Contribute);
    }

    public float Progress
    {
        get { return progressBarForegroundImage.fillAmount; }
        // Values outside 0..1 are clamped, e.g. 1.3 fills the bar fully and -0.2 empties it.
        set { progressBarForegroundImage.fillAmount = Mathf.Clamp01(value); }
    }

    public string VotingOption
    {
        get { return votingOptionName.text; }
        set
        {
            // The compare ignores case, so a name that differs only in case, such as "runway"
            // after "Runway", leaves both label and sprite unchanged. The sprite is reloaded only
            // when the name really changes.
            if (string.Compare(votingOptionName.text, value, true) != 0)
            {
                votingOptionName.text = value;
                votingOptionImage.sprite = Resources.Load<Sprite>(string.Format("Voting/{0}", value));
            }
        }
    }

    public void EnableButton(VotingOptionButton button)
    {
        // Both buttons are hidden first, so at most one is visible afterwards; an unhandled value
        // leaves both hidden.
        contributeButton.gameObject.SetActive(false);
        purchaseButton.gameObject.SetActive(false);

        switch (button)
        {
            case VotingOptionButton.Purchase:
                {
                    purchaseButton.gameObject.SetActive(true);
                }
                break;

            case VotingOptionButton.Contribute:
                {
                    contributeButton.gameObject.SetActive(true);
                }
                break;

            default:
                TORBENIADebug.Log("AirportExpansionVotingOptionIO.EnableButton: Unhandled button type.");
				break;
        }
    }

    public void OnPurchaseButtonPressed()
    {
		// Purchasing goes ahead only at zero or fewer points; otherwise the card switches to
		// Contribute without buying.
		if (PlayerDataManager.Instance.AirportPoints <= 0)
		{
			_votingUI.Purchase();
		}
		else
		{
			TORBENIADebug.LogError("AirportExpansionVotingUI.OnPurchaseButtonPressed: This button should not be enabled right now because player has enough AP, switching to Contribute button.");
			EnableButton(VotingOptionButton.Contribute);
		}
    }

    public void OnContributeButtonPressed()
    {
		// Contributing needs at least one point; the card passes itself so the voting UI can read
		// its option name.
		if (PlayerDataManager.Instance.AirportPoints > 0)
		{
			_votingUI.Contribute(this);
		}		
		else
		{
			TORBENIADebug.LogError("AirportExpansionVotingUI.OnContributeButtonPressed: This button should not be enabled right now because player does not have enough AP, switching to Purchase button.");
			EnableButton(VotingOptionButton.Purchase);
		}
    }
}
