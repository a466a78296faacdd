/*
 * Wire form of a decision answer. After the base header, Serialize appends the decision as a
 * 4-byte int and the answer as a 1-byte bool, 5 payload bytes in all. Deserialize reads them back
 * in that order from the base's offset.
 */
using System;
using System.Linq;

/// <summary>
/// The master client's yes/no answer to a RequestDecisionMessage, sent to the whole shard.
/// </summary>
public class RequestBoolDecisionReply : CommMessageBase
{
    public AirportDecision AirportDecision;
    public bool BoolDecisionReply;

    public RequestBoolDecisionReply()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public RequestBoolDecisionReply(byte[] bytes) : base(bytes) { }

    public override byte[] Serialize()
    {
        return base.Serialize()
            .Concat(BitConverter.GetBytes((int)AirportDecision))
            .Concat(BitConverter.GetBytes(BoolDecisionReply))
            .ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var base_read = base.Deserialize(bytes);
        // Any int casts to AirportDecision, so an unknown value is kept rather than rejected.
        AirportDecision = (AirportDecision)SerializationHelpers.BytesToInt(bytes, ref base_read);
        BoolDecisionReply = SerializationHelpers.BytesToBool(bytes, ref base_read);
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Decision reply: {0} = {1}.", AirportDecision, BoolDecisionReply);
    }
}
