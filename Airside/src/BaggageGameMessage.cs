/*
 * Sends only the base type header; the message has no payload fields.
 */
using System;
public class BaggageGameMessage : CommMessageBase
{
    public BaggageGameMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public BaggageGameMessage(byte[] bytes) : base(bytes) { }

}
