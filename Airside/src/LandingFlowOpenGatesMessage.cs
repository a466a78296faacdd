/*
 * Sends only the base type header; the message's own type carries the meaning.
 */
using System;
public class LandingFlowOpenGatesMessage : CommMessageBase
{
    public LandingFlowOpenGatesMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public LandingFlowOpenGatesMessage(byte[] bytes) : base(bytes) { }

}
