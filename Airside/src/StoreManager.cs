/*
 * Links a store spot in the scene to its cached item list. Start fills the spawn-point slots in
 * order from the list for StoreId. ShowUI moves the player to a random spot and passes OpenStoreUI
 * as the callback of that move. OpenStoreUI zooms the camera in, stops movement and opens the
 * store or vending-machine UI, and CloseUI undoes these steps. The zoom panels are optional.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab.ClientModels;
using TORBENIA.UnityExtensions;

public class StoreManager : MonoBehaviour
{
    public string StoreId = null;
    public bool IsVendingMachine = false;
    public GameObject ZoomedOutPanel;
    public GameObject ZoomedInPanel;
    public Transform TargetCameraPosition;
    public PositionPicker TargetPlayerPosition;
    public List<StoreItemHandler> SpawnPoints;

    private List<StoreItem> _store;
    private CameraManager _cameraManager;

    protected virtual void Awake()
    {
        this.CheckReferenceSet(TargetCameraPosition);
        this.CheckReferenceSet(TargetPlayerPosition);

        if(ZoomedOutPanel)
        {
            ZoomedOutPanel.SetActive(true);
        }
        if(ZoomedInPanel)
        {
            ZoomedInPanel.SetActive(false);
        }
    }

    void Start()
    {
        _cameraManager = UnityEngine.Camera.main.GetComponent<CameraManager>();
        if (_cameraManager == null)
        {
            TORBENIADebug.LogErrorFormat("StoreManager.Start: Camera Manager script not found");
        }

        _store = VersionManager.Instance.GetCachedStoreInfo(StoreId);

        // When no store list is cached, none of the slots are set up.
        if(_store == null)
        {
            TORBENIADebug.LogErrorFormat("StoreManager.Start: Version Manager Not loaded correctly. Store {0} == null.", StoreId);
            return;
        }

        for (int spawnPointIndex = 0; spawnPointIndex < SpawnPoints.Count; spawnPointIndex++)
        {
            // Slots and store items are paired by index. With 6 spawn points and 4 items, slots 0
            // to 3 are set up and hidden, and slots 4 and 5 are skipped. Items past the last slot
            // are never shown.
            if (spawnPointIndex < _store.Count)
            {
                SpawnPoints[spawnPointIndex].Item = _store[spawnPointIndex];
                SpawnPoints[spawnPointIndex].SetUp(IsVendingMachine);
                SpawnPoints[spawnPointIndex].HideUI();
            }
        }
    }


    public void ShowUI()
    {
        // A new spot is picked on each call, so the player may stand somewhere different on each
        // visit.
        Vector3 randomPosition = TargetPlayerPosition.GetRandomPosition();
        PlayerAPI.Instance.PlayerMovement.SetTargetPosition(randomPosition, OpenStoreUI);
    }

    public void CloseUI()
    {
        // The selection is cleared before the slots are hidden, so each slot's UpdateState sees no
        // selected store and hides its purchased tick.
        if (IsVendingMachine)
        {
            VendingMachineUIManager.Instance.SelectedStore = null;
        }
        else
        {
            StoreUIManager.Instance.SelectedStore = null;
        }
        if (ZoomedOutPanel)
        {
            ZoomedOutPanel.SetActive(true);
        }
        if (ZoomedInPanel)
        {
            ZoomedInPanel.SetActive(false);
        }

        for (int spawnPointIndex = 0; spawnPointIndex < SpawnPoints.Count; spawnPointIndex++)
        {
            SpawnPoints[spawnPointIndex].HideUI();
        }

        if (PlayerAPI.Instance != null &&
            PlayerAPI.Instance.PlayerMovement != null)
        {
            PlayerAPI.Instance.PlayerMovement.ToggleMovement(true, true);
        }
        _cameraManager.SwitchToFollowPlayerMode();
    }
    private void OpenStoreUI()
    {
        UIManager.Instance.HideUI();

        if (ZoomedOutPanel)
        {
            ZoomedOutPanel.SetActive(false);
        }
        if (ZoomedInPanel)
        {
            ZoomedInPanel.SetActive(true);
        }

        _cameraManager.SwitchToGoToTransformMode(TargetCameraPosition);

        // Grant the player pending coins first before allowing any sort of purchase on the store in order to keep the currency total in sync with the server.
        PlayerDataManager.Instance.GrantBatchedCoinsAndAP();

        PlayerAPI.Instance.PlayerMovement.ToggleMovement(false, true);

        if (IsVendingMachine)
        {
            VendingMachineUIManager.Instance.OpenStore(this);
        }
        else
        {
            StoreUIManager.Instance.OpenStore(this);
        }
        // Slots are shown after OpenStore, so their UpdateState uses whatever selection the UI
        // manager holds by then.
        for (int spawnPointIndex = 0; spawnPointIndex < SpawnPoints.Count; spawnPointIndex++)
        {
            SpawnPoints[spawnPointIndex].ShowUI();
        }
    }
}
