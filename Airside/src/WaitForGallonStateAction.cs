using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

public class WaitForGallonStateAction : FsmStateAction
{
    private float _elapsedTime;

    public GallonState GallonStateToWaitFor;

    [Tooltip("Trigger event when wen Gallon is in correct state.")]
    [RequiredField] public FsmEvent EventOnArrival;

    public float TimeToWaitBetweenPollChecks = 5.0f;

    public override void OnEnter()
    {
        base.OnEnter();

        CheckState();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Frame time builds up until it exceeds the interval, then a check runs and the timer
        // restarts from zero.
        _elapsedTime += Time.deltaTime;
        if (_elapsedTime > TimeToWaitBetweenPollChecks)
        {
            CheckState();
            _elapsedTime = 0.0f;
        }
    }

    private void CheckState()
    {
        if (GallonCar.Instance.CurrentGallonState.HasFlag(GallonStateToWaitFor))            
        {
            TORBENIADebug.LogWarning(string.Format("Gallon state is: {0}. State to look for is: {1}",
                GallonCar.Instance.CurrentGallonState,
                GallonStateToWaitFor));

            Fsm.Event(EventOnArrival);
        }
    }

}
