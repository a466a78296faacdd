/*
 * Shows the world state of one scene item. SetState hides the target object only for Disabled,
 * shows it otherwise, and records its current scale as the target. While the state is InProgress,
 * Update grows the object from a tenth of unit size toward that scale as the finish time
 * approaches.
 */
using UnityEngine;

public class WorldStateSceneItem : MonoBehaviour
{
    public string worldItemId;
    public System.DateTime timeToFinishBuilding;
    public BuildingStateItem.BuildingStates currentItemState;
    public GameObject objectToEnableInScene;

    Vector3 _initalScale;

    public void SetState(BuildingStateItem.BuildingStates worldItemState)
    {
        currentItemState = worldItemState;
        objectToEnableInScene.SetActive(worldItemState != BuildingStateItem.BuildingStates.Disabled);
        TORBENIADebug.Log(string.Format("Setting state on {0} to {1}", worldItemId, worldItemState));
        // Read after activation on every call, so calling again while the object is mid-growth
        // takes the reduced scale as the new target.
        _initalScale = objectToEnableInScene.transform.localScale;
    }

    void Update()
    {
        switch (currentItemState)
        {
            case BuildingStateItem.BuildingStates.InProgress:
                // Becomes zero or negative once the finish time has passed.
                var secondsLeft = (float)(timeToFinishBuilding - System.DateTime.UtcNow).TotalSeconds;
                // t is 1 over seconds left: 10 s gives 0.1; under 1 s, Lerp clamps t to 1, and past the finish time it is 1.
                objectToEnableInScene.transform.localScale = Vector3.Lerp(new Vector3(.1f, .1f, .1f), _initalScale, secondsLeft > 0 ? 1 / secondsLeft : 1);
            break;
            default:
            break;
        }
    }
}
