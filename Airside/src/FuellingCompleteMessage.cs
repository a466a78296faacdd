/*
 * Sends only the base type header as a payload-free message of its own type.
 */
using System;
public class FuellingCompleteMessage : CommMessageBase
{
    public FuellingCompleteMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public FuellingCompleteMessage(byte[] bytes) : base(bytes) { }

}
