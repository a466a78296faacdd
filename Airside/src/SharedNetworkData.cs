/*
 * Keeps a player's display name, id, name-plate flag and character look in step across Photon
 * clients. Only the local player's avatar sends data. On Start it sends to everyone else, and when
 * a player joins it sends to that new player alone. Every copy of the avatar, whether local or a
 * proxy, receives through the two RPC handlers, which deserialize the visual bytes and rebuild the
 * character with CharacterBuilder. The two components are cached in Awake, so they exist before
 * Start or any RPC uses them.
 */
using TORBENIA.UnityExtensions;


using TORBENIA.Airside.CommonCode;
using UnityEngine;

public class SharedNetworkData : Photon.PunBehaviour
{
	#region RPC Constants
    private const string UPDATE_FULL_SHARED_NETWORK_DATA = "UpdateFullSharedNetworkData";
    private const string UPDATE_CUSTOMIZATION_SHARED_NETWORK_DATA = "UpdateCustomizationSharedNetworkData";
    #endregion

    #region Public Fields
    /// <summary>
    /// Set only by UpdateFullSharedNetworkData on receiving clients; the local avatar reads from
    /// PlayerDataManager instead.
    /// </summary>
    public string UserName;
    public string PlayFabId;
    /// <summary>
    /// Sent as true only when the account's ApprovalStatus is Verified.
    /// </summary>
    public bool ShowNamePlate;

    private CharacterBuilder _localCharacterBuilder;
    private PlayerOHD _localPlayerOHD;
    #endregion

    #region Unity Functions
    void Awake()
    {
        _localCharacterBuilder = this.CheckComponentExists<CharacterBuilder>();
        _localPlayerOHD = this.CheckComponentExists<PlayerOHD>();
    }

    void Start()
    {
        // Only the owning client's avatar rebuilds from local data and broadcasts; proxies wait
        // for the RPC.
        if (gameObject.IsPlayerAvatar())
        {
            _localCharacterBuilder.LoadDataToRebuildCharacter(PlayerDataManager.Instance.CharacterVisualDataInstance);
            SendFullUpdateToProxies();
        }
    }
    #endregion

    #region Photon Functions
    /// <summary>
    /// Sends the full state point-to-point to newPlayer alone, so clients already in the room are
    /// not re-sent data they have.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        //Only the local player avatar should send their information to newly connected players
        if (gameObject.IsPlayerAvatar())
        {
            // Pass all visual properties to this PlayerInstance
            TORBENIADebug.LogFormat("SharedNetworkData.OnServicePlayerConnected - Sending my data to newly connected player - DisplayName: {0}, PID: {1}, ShowNamePlate: {2} and Character Visual Data: {3} bytes", PlayerDataManager.Instance.DisplayName, PlayerDataManager.Instance.PlayFabId, (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Verified), PlayerDataManager.Instance.CharacterVisualDataInstance.SerializeToBytes().Length);
            // ShowNamePlate is computed here as ApprovalStatus == Verified, and the visual data is
            // serialized again for the payload after being serialized for the log.
            PlayerAPI.Instance.PhotonViewInstance.RPC(UPDATE_FULL_SHARED_NETWORK_DATA, newPlayer, PlayerDataManager.Instance.DisplayName, PlayerDataManager.Instance.PlayFabId, PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Verified, PlayerDataManager.Instance.CharacterVisualDataInstance.SerializeToBytes());
        }
    }

    #endregion

    #region Sync Methods
    [PunRPC]
    private void UpdateFullSharedNetworkData(string username, string playfabId, bool showNameplate, byte[] characterVisualDataBytes)
    {
        TORBENIADebug.LogFormat("SharedNetworkData.FullSharedNetworkDataRequest - Received full data from player - DisplayName: {0}, PlayFabId: {1}, ShowNamePlate: {2} and Character Visual Data: {3} bytes", username, playfabId, showNameplate, characterVisualDataBytes.Length);
        // Fields are assigned before SetPlayerName so that they are in place when the name plate
        // is refreshed.
        UserName = username;
        PlayFabId = playfabId;
        ShowNamePlate = showNameplate;
        _localPlayerOHD.SetPlayerName();

        // Deserialization starts at byte 0; the index is passed by ref and advanced, but its final
        // value is not used.
        int deserializationIndex = 0;
        CharacterVisualData characterVisualData = CharacterVisualData.DeserializeFromBytes(characterVisualDataBytes, ref deserializationIndex);
        _localCharacterBuilder.LoadDataToRebuildCharacter(characterVisualData);
    }

	[PunRPC]
    public void UpdateCustomizationSharedNetworkData(byte[] characterVisualDataBytes)
    {
        TORBENIADebug.LogFormat("SharedNetworkData.CustomizationSharedNetworkDataUpdate - Received customization data from player - Character Visual Data: {0} bytes", characterVisualDataBytes.Length);
        int deserializationIndex = 0;
        CharacterVisualData characterVisualData = CharacterVisualData.DeserializeFromBytes(characterVisualDataBytes, ref deserializationIndex);
        _localCharacterBuilder.LoadDataToRebuildCharacter(characterVisualData);
    }
    #endregion

    #region Send Updates to Proxies
    public void SendFullUpdateToProxies()
    {
        // PhotonTargets.Others keeps the sender from re-applying its own data, since Start already
        // rebuilt it locally.
        PlayerAPI.Instance.PhotonViewInstance.RPC(UPDATE_FULL_SHARED_NETWORK_DATA, PhotonTargets.Others, PlayerDataManager.Instance.DisplayName, PlayerDataManager.Instance.PlayFabId, PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Verified, PlayerDataManager.Instance.CharacterVisualDataInstance.SerializeToBytes());
    }
	
	/// <summary>
	/// Lighter variant for appearance changes: sends only the serialized visual data, handled by
	/// UpdateCustomizationSharedNetworkData.
	/// </summary>
	public void SendCustomizationUpdateToProxies()
	{
		PlayerAPI.Instance.PhotonViewInstance.RPC(UPDATE_CUSTOMIZATION_SHARED_NETWORK_DATA, PhotonTargets.Others, PlayerDataManager.Instance.CharacterVisualDataInstance.SerializeToBytes());
	}
    #endregion
}
