// Stand-in for PlayMaker (PlayMakerFSM): the MonoBehaviour that owns one Fsm. The FSM starts on Start
// (unless something started it before), runs one step per Update, and leaves its state when destroyed.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    // Copied with the component by Instantiate (states, actions, variables), as Unity copies a serialized FSM.
    public Fsm Fsm { get; private set; }

    public PlayMakerFSM()
    {
        Fsm = new Fsm(this);
    }

    public string ActiveStateName => Fsm.ActiveStateName;

    public void SendEvent(string eventName)
    {
        Fsm.Event(eventName);
    }

    private void Awake()
    {
        Fsm.Rewind();
    }

    private void Start()
    {
        if (!Fsm.Initialized)
        {
            Fsm.Start();
        }
    }

    private void Update()
    {
        Fsm.Update();
    }

    private void OnDestroy()
    {
        Fsm.Stop();
    }
}
