/*
 * Keeps a single trunk car that survives scene loads. On Awake it becomes the static Instance,
 * with the last one to wake replacing any earlier one, and it gets a fixed view ID.
 */
using UnityEngine;

public class TrunkCar : MetaInteractionObject {
    public enum TrunkState {
        InWorkshop,
        NextToWorkshopDoor,
        OnAirfield,
        InWarehouse
    }
    public Vector3 AndyAnchorPointLocalPosition = new Vector3(1f, 0.6f, 0f);
    TrunkState _currentTrunkState;
    static TrunkCar _instance;
    public static TrunkCar Instance { get { return _instance; } }
    protected override void Awake () {
        base.Awake ();
        _instance = this;
        DontDestroyOnLoad (this.gameObject);
        this.PhotonViewInstance.viewID = 504;
    }
}
