using System;
/// <summary>
/// Carries no fields. A player joining the shard asks with it for the landing flow state; the master client answers each part privately.
/// </summary>
public class RequestLandingFlowStateMessage : CommMessageBase
{
    public RequestLandingFlowStateMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public RequestLandingFlowStateMessage(byte[] bytes) : base(bytes) { }

}
