/// <summary>
/// Progress of a vehicle's request for the master client's decision.
/// </summary>
public enum DecisionState
{
    None = 0,
    WaitingReply,
    DecisionTaken
}
