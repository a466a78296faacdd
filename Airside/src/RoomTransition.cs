/*
 * Base class for room switches: it stores the destination lobby and a fill level whose setter
 * always calls the overridable RefreshUI, and it starts the transition through the map UI.
 */
using UnityEngine;

public class RoomTransition : MonoBehaviour
{
    public SceneConstants.Scene destinationLobby;

    public int InstanceId { get; set; }

    private float _percentageFull;
    public float PercentageFull
    {
        get { return _percentageFull; }
        set
        {
            _percentageFull = value;
            RefreshUI();
        }
    }

    public virtual void RefreshUI() { }

    public bool AllowInteractions { get; set; }

    protected void SwitchRoom(bool transitFromMap = false)
    {
        UIManager.Instance.MapUIInstance.StartTransition(destinationLobby, transitFromMap);
    }
}
