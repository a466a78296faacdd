/*
 * Sets the run and walk speeds of a PlayerMovement on entry and records the speeds it replaced.
 * OnEnter selects the movement component, then applies each speed whose Modify flag is set through
 * SetRunSpeed or SetWalkSpeed. It writes the returned previous value into OldRunSpeed or
 * OldWalkSpeed, and finishes. If no component is found, it logs an error and finishes without
 * changes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

// Set the run speed of a player.
[ActionCategory("TORBENIA/Movement")]
public class SetSpeedAction : FsmStateAction
{
    private PlayerMovement _playerMovement;

    [Tooltip("If an Animation handler is not set, we will look for one in the parent object.")]
    [CheckForComponent(typeof(PlayerMovement))]
    public PlayerMovement PlayerMovement;

    public bool UsePlayer;

    [Note("Default = 3")]
    public FsmFloat NewRunSpeed;
    public bool ModifyRunSpeed = true;
    [Note("store what was the old run speed.")]
    public FsmFloat OldRunSpeed;

    [Note("Default = 1.5")]
    public FsmFloat NewWalkSpeed;
    public bool ModifyWalkSpeed = true;
    [Note("store what was the old walk speed.")]
    public FsmFloat OldWalkSpeed;


    public override void OnEnter()
    {
        // With no assigned component, the owner and then its parents are searched.
        if (PlayerMovement == null)
        {
            _playerMovement = Owner.GetComponentInParent<PlayerMovement>();
        }
        else
        {
            _playerMovement = PlayerMovement;
        }

        // UsePlayer overrides both the assigned component and the parent lookup with the local
        // player's PlayerMovement.
        if (UsePlayer)
        {
            _playerMovement = PlayerAPI.Instance.PlayerMovement;
        }


        if (_playerMovement == null)
        {
            TORBENIADebug.LogError(string.Format("No Player Movement found on {0}.", Owner.name));
            Finish();
            return;
        }

        // Each flag works independently, so run speed can change while walk speed stays put;
        // OldRunSpeed is written only when ModifyRunSpeed is set.
        if (ModifyRunSpeed)
        {
            float oldRunSpeed;
            _playerMovement.SetRunSpeed(NewRunSpeed.Value, out oldRunSpeed);
            OldRunSpeed.Value = oldRunSpeed;
        }

        if (ModifyWalkSpeed)
        {
            float oldWalkSpeed;
            _playerMovement.SetWalkSpeed(NewWalkSpeed.Value, out oldWalkSpeed);
            OldWalkSpeed.Value = oldWalkSpeed;
        }

        Finish();
    }
}
