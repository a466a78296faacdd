/*
 * Moves a MetaInteractionObject to a new room scene by setting its CurrentScene on entry. The
 * scene is first checked with SceneConstants.IsRoomScene. Vehicle.None then selects the owner's
 * own component and Vehicle.Trunk selects the TrunkCar singleton. Any other vehicle logs a warning
 * and changes nothing.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

// TORBENIA: Update the current room of a meta interaction object.
public class UpdateRoomForMetaObjectAction : FsmStateAction
{
    public SceneConstants.Scene NewSceneForMetaObj;
    public Vehicle VehicleToUpdate;

    public override void OnEnter()
    {
        base.OnEnter();

        if(!SceneConstants.IsRoomScene(NewSceneForMetaObj))
        {
            TORBENIADebug.LogError(string.Format("AndyUpdateCurrentRoomAction.OnEnter() -  {0} is an invalid room for Andy.", NewSceneForMetaObj));
            Finish();
            return;
        }

        MetaInteractionObject interactionObj;

        // Only these two cases reach the assignment below; every path, the early exits included,
        // ends in Finish.
        switch (VehicleToUpdate)
        {
            case Vehicle.None:
                interactionObj = Owner.GetComponent<MetaInteractionObject>();
                break;
            case Vehicle.Trunk:
                interactionObj = TrunkCar.Instance;
                break;
            default:
                TORBENIADebug.LogWarning(string.Format("UpdateRoomForMetaObjectAction.OnEnter - {0} is not supported yet.", VehicleToUpdate));
                Finish();
                return;
        }

        interactionObj.CurrentScene = NewSceneForMetaObj;

        Finish();

    }
}
