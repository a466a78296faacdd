/*
 * Spawns random litter when a room activates and pays a random coin and airport-point reward when
 * litter is cleaned. Awake and Start subscribe to room activation and move input; OnDestroy
 * unsubscribes from both. Each move input is raycast from the main camera, and hitting a
 * LitterObject calls its OnClick. On room activation every active litter object is hidden, then
 * one roll against PercentageToLitter decides whether LitterAmountToSpawn random spots are shown.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class LitterManager : TORBENIASingleton<LitterManager>
{
    //---------------------------------------------------------------------
    // Public fields
    //---------------------------------------------------------------------

    [Range(0,1)]
    public float PercentageToLitter;

    /// <summary>
    /// Number of random picks per spawning room; picks may repeat.
    /// </summary>
    public int LitterAmountToSpawn = 1;

    /// <summary>
    /// Both vectors hold an x..y range from which GrantReward draws.
    /// </summary>
    public Vector2 CoinReward;
    public Vector2 AirportPointsReward;

    //---------------------------------------------------------------------
    // Public methods
    //---------------------------------------------------------------------

    public void GrantReward()
    {
        // Random.Range on floats includes both ends, and the cast truncates: CoinReward (5,10)
        // gives 5 to 9 in nearly all rolls and 10 only when the roll equals 10 exactly.
        PlayerDataManager.Instance.GrantCoinsAndAPs((int)Random.Range(CoinReward.x, CoinReward.y),
                    (int)Random.Range(AirportPointsReward.x, AirportPointsReward.y) );
    }

    //---------------------------------------------------------------------
    // Unity functions
    //---------------------------------------------------------------------

    void Awake()
    {
        // Subscribed in Awake so this manager receives room activations raised before its Start
        // runs.
        ShardManager.OnRoomActivated += OnRoomActivated;
    }

    void Start()
    {
        InputManager.Instance.OnMoveInput += SetTargetPosition;
    }

    void OnDestroy()
    {
        ShardManager.OnRoomActivated -= OnRoomActivated;
        // Both subscriptions are removed here so the input manager and the static event keep no
        // reference to a destroyed manager.
        InputManager.Instance.OnMoveInput -= SetTargetPosition;
    }

    //---------------------------------------------------------------------
    // Private functions
    //---------------------------------------------------------------------

    private void SetTargetPosition(Vector3 screenPosition, bool _isTapBlocked)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        RaycastHit hit;

        // Masks out only the ProxyAvatar layer. If layer 8 is ProxyAvatar, the mask is every bit
        // except bit 8, so taps pass through proxy avatars to litter behind them.
        int layerMask = ~(1 << LayerMask.NameToLayer(LayerName.ProxyAvatar.ToString()));

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
        {
            LitterObject litter = hit.collider.gameObject.GetComponent<LitterObject>();

            if(litter != null)
            {
                // Only the first collider hit counts; litter behind another object on an included
                // layer is not reached.
                litter.OnClick();
            }
        }
    }


    private void OnRoomActivated()
    {
        // FindObjectsOfType returns only active objects, so litter deactivated by
        // ShowLitter(false) earlier does not appear in this array.
        LitterObject[] litterObjects = FindObjectsOfType<LitterObject>();

        foreach(LitterObject litter in litterObjects)
        {
            litter.ShowLitter(false);
        }

        // One roll per room decides whether any litter appears at all (in a room with litter spots).
        if(litterObjects.Length > 0 && Random.Range(0f, 1f) < PercentageToLitter)
        {
            for(int i =0;i< LitterAmountToSpawn;i++)
            {
                // Picks with repetition, so fewer than LitterAmountToSpawn items may show.
                int r = Random.Range(0, litterObjects.Length);
                litterObjects[r].ShowLitter(true);
            }
        }

    }
}
