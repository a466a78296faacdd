/*
 * Gathers the player prefab's components and exposes them as properties, with RequireComponent
 * making Unity add each one. Awake runs on both the local and the remote copies of a player. It
 * caches the components, enables the local-only components only where the PhotonView is owned,
 * names the object and picks its avatar layer. Only the owned copy then sets the static Instance,
 * through which the other files here reach the local player.
 */
using UnityEngine;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(PlayerMovement))]
[RequireComponent(typeof(PlayerOHD))]
[RequireComponent(typeof(PlayerChairHelper))]
[RequireComponent(typeof(AvatarAnimatedFootTexture))]
[RequireComponent(typeof(SkinnedMeshCombiner))]
[RequireComponent(typeof(LanyardAvatarView))]
[RequireComponent(typeof(DestinationPicker))]
[RequireComponent(typeof(SharedNetworkData))]
[RequireComponent(typeof(CharacterBuilder))]
[RequireComponent(typeof(AnimationHandler))]
[RequireComponent(typeof(PlayerFootsteps))]
[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(NetworkSpawner))]
[RequireComponent(typeof(FaceAvatarView))]
[RequireComponent(typeof(PhotonView))]
public class PlayerAPI : MonoBehaviour
{
    public PlayerOHD PlayerOHD { get; private set; }
    public PhotonView PhotonViewInstance { get; private set; }
    public PlayerMovement PlayerMovement { get; private set; }
    public CharacterBuilder CharacterBuilder { get; private set; }
    public DestinationPicker DestinationPicker { get; private set; }
    public SharedNetworkData SharedNetworkData { get; private set; }
    public SkinnedMeshCombiner SkinnedMeshCombiner { get; private set; }
    public LanyardAvatarView LanyardAvatarView { get; private set; }
    public FaceAvatarView FaceAvatarView { get; private set; }
    public AnimationHandler AnimationHandler { get; private set; }
    public NetworkSpawner NetworkSpawner { get; private set; }
    public CapsuleCollider CapsuleCollider { get; private set; }
    /// <summary>
    /// Found among the children and not listed in RequireComponent, so this can be null.
    /// </summary>
    public NavMeshAgent NavMeshAgentInstance { get; private set; }
    public PlayerChairHelper PlayerChairHelperInstance { get; private set; }

    public static PlayerAPI Instance { get; private set; }

    public bool IsMine(PhotonView photonView)
    {
        return photonView == PhotonViewInstance;
    }

	// Awake is called on component initialization (when the component is constructed, ie. an instance of it is being created, whether or not it's enabled)
	public void Awake ()
	{
        // get the necessary components
        PlayerOHD = this.CheckComponentExists<PlayerOHD>();
        PhotonViewInstance = this.CheckComponentExists<PhotonView>();
        PlayerMovement = this.CheckComponentExists<PlayerMovement>();
        CharacterBuilder = this.CheckComponentExists<CharacterBuilder>();
        DestinationPicker = this.CheckComponentExists<DestinationPicker>();
        SharedNetworkData = this.CheckComponentExists<SharedNetworkData>();
        SkinnedMeshCombiner = this.CheckComponentExists<SkinnedMeshCombiner>();
        LanyardAvatarView = this.CheckComponentExists<LanyardAvatarView>();
        FaceAvatarView = this.CheckComponentExists<FaceAvatarView>();
        AnimationHandler = this.CheckComponentExists<AnimationHandler>();
        NetworkSpawner = this.CheckComponentExists<NetworkSpawner>();
        CapsuleCollider = this.CheckComponentExists<CapsuleCollider>();
        NavMeshAgentInstance = GetComponentInChildren<NavMeshAgent>();
        PlayerChairHelperInstance = this.CheckComponentExists<PlayerChairHelper>();

        // maintain the master/proxy items
        var isMine = PhotonViewInstance.isMine;

        // enable if it's mine
        this.enabled = isMine;
        // Like this component just above, these three stay enabled only on the owned copy; proxies
        // keep them disabled.
        this.DestinationPicker.enabled = isMine;
        this.LanyardAvatarView.enabled = isMine;
        this.FaceAvatarView.enabled = isMine;

        CapsuleCollider.isTrigger = true;
        // For example, ownerId 3 gives "Player_3" on the owned copy and "ProxyCharacter_3" on a
        // proxy.
        gameObject.name = isMine ? "Player_" : "ProxyCharacter_";
        gameObject.name += PhotonViewInstance.ownerId;

        // The proxy layer is the one DestinationPicker leaves out of its raycast.
        SkinnedMeshCombiner.layerName = isMine ? LayerName.LocalAvatar : LayerName.ProxyAvatar;

        // Proxies stop here, so only an owned copy can become Instance.
        if (!isMine) return;

        // A second owned copy only logs an error, and the first stays as Instance.
        if (Instance != null)
        {
            TORBENIADebug.LogError("Player API is trying to re-assign singleton! This should never happen!");
            return;
        }

        Instance = this;
    }

}
