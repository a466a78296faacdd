using System;
/// <summary>
/// Carries no fields. Registered in CommUtil so its type tag is known; the answers to a
/// RequestDecisionMessage travel as RequestBoolDecisionReply.
/// </summary>
public class RequestDecisionReply : CommMessageBase
{
    public RequestDecisionReply()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public RequestDecisionReply(byte[] bytes) : base(bytes) { }

}
