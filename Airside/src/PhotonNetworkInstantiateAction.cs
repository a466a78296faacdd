/*
 * Spawns the network object named SpawnName through Photon at the SpawnPosition object's position
 * and rotation, in group 0, then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Customisations")]
public class PhotonNetworkInstantiateAction : FsmStateAction
{
    public string SpawnName;

    public FsmGameObject SpawnPosition;

    /// <summary>
    /// Called when the action is executed.
    /// </summary>
    public override void OnEnter()
    {
        PhotonNetwork.Instantiate(SpawnName, SpawnPosition.Value.transform.position, SpawnPosition.Value.transform.rotation, 0);
        Finish();
    }
}
