/*
 * Shows one server entry in a server list: its name, a colour-coded population bar, a friends
 * marker and a join button. UpdateServerState stores the shard and redraws the entry; clicking
 * join picks a destination scene for that shard, asks ShardManager to switch to it and closes the
 * smartphone UI.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class ServerInstanceUI : MonoBehaviour
{
    public Text ServerNameText;
    public Button JoinServerButton;
    public Slider ServerPopulationSlider;
    public Image HasFriendsOnServerImage;
    public RectTransform PoorServerRectTransform;
    public RectTransform FairServerRectTransform;
    public RectTransform HealthyServerRectTransform;

    private SceneConstants.Shard _shardName;

    private void OnEnable()
    {
        JoinServerButton.onClick.AddListener(OnJoinServerButtonClick);
    }

    private void Update()
    {
        // Reset to unit scale every frame, so any scale applied by a parent layout or animation
        // never sticks.
        transform.localScale = Vector3.one;
    }

    private void OnDisable()
    {
        JoinServerButton.onClick.RemoveListener(OnJoinServerButtonClick);
    }

    /// <summary>
    /// percentageFull is a fraction from 0 to 1; at 0.8 or more the server counts as full, its bar
    /// is drawn full and joining is disabled whatever isInteractable says.
    /// </summary>
    public void UpdateServerState(SceneConstants.Shard serverName, float percentageFull, bool isInteractable, bool hasFriends)
    {
        _shardName = serverName;

        ServerNameText.text = serverName.ToString();

        bool isFull = percentageFull >= 0.8f;
        UpdateFillRectTransform(percentageFull, isFull);

        JoinServerButton.interactable = isInteractable && !isFull;

        HasFriendsOnServerImage.enabled = hasFriends;
    }

    private void OnJoinServerButtonClick()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        SceneConstants.Scene destinationScene;

        // A new shard always starts in the Workshop; otherwise a player already in a Photon room
        // keeps ShardManager's current destination scene, and one outside a room goes to the
        // shard's preferred room.
        bool isNewShard = ShardManager.Instance.IsANewShard(_shardName);

        if (isNewShard)
        {
            destinationScene = SceneConstants.Scene.Workshop;
        }
        else
        {
            destinationScene = PhotonNetwork.inRoom ? 
                ShardManager.Instance.DestinationScene : 
                ShardManager.Instance.GetPreferredRoom(_shardName); 
        }

        ShardManager.Instance.SwitchRoomAndShard(destinationScene, _shardName);

        UIManager.Instance.SmartphoneUIInstance.ShowSmartphone(false);
    }

    /// <summary>
    /// Only one of the three fill images is active and used as the slider fill: below 0.3 healthy,
    /// 0.3 up to 0.6 fair, above that poor.
    /// </summary>
    private void UpdateFillRectTransform(float percentageFull, bool isFull)
    {
        FairServerRectTransform.gameObject.SetActive(false);
        PoorServerRectTransform.gameObject.SetActive(false);
        HealthyServerRectTransform.gameObject.SetActive(false);

        // bar will appear empty below 5%
        percentageFull = Mathf.Clamp(percentageFull, 0.05f, 1f);

        if (percentageFull < 0.3f)
        {
            ServerPopulationSlider.fillRect = HealthyServerRectTransform;
            HealthyServerRectTransform.gameObject.SetActive(true);
        }
        else if ((percentageFull >= 0.3f) && (percentageFull < 0.6f))
        {
            ServerPopulationSlider.fillRect = FairServerRectTransform;
            FairServerRectTransform.gameObject.SetActive(true);
        }
        else
        {
            ServerPopulationSlider.fillRect = PoorServerRectTransform;
            PoorServerRectTransform.gameObject.SetActive(true);
        }

        // A value of 0 is clamped to 0.05 and still shows a small healthy bar; 0.85 is full, drawn
        // at 1 with the poor fill.
        ServerPopulationSlider.value = isFull ? 1f : percentageFull;
    }
}
