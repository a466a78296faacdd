using System;
/// <summary>
/// Carries no fields. It asks the master client of every room that hears it for a RoomPopulationMessage.
/// </summary>
public class RequestPopulationMessage : CommMessageBase
{
    public RequestPopulationMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public RequestPopulationMessage(byte[] bytes) : base(bytes) { }

}
