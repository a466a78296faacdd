using System;
/// <summary>
/// Carries no fields. Receiving this type alone tells every client to restart the landing flow.
/// </summary>
public class ResetLandingFlowMessage : CommMessageBase
{
    public ResetLandingFlowMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public ResetLandingFlowMessage(byte[] bytes) : base(bytes) { }

}
