/*
 * Wire form of a decision request. After the base header, Serialize appends the decision and the
 * scene that should answer, each as a 4-byte int. Deserialize reads them back in the same order.
 */
using System;
using System.Linq;

/// <summary>
/// Asks the master client of SceneToReply to take a decision for the shard; the answer comes back
/// as a RequestBoolDecisionReply.
/// </summary>
public class RequestDecisionMessage : CommMessageBase
{
    public AirportDecision AirportDecision;
    public SceneConstants.Scene SceneToReply;

    public RequestDecisionMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public RequestDecisionMessage(byte[] bytes) : base(bytes) { }

    public override byte[] Serialize()
    {
        return base.Serialize()
            .Concat(BitConverter.GetBytes((int)AirportDecision))
            .Concat(BitConverter.GetBytes((int)SceneToReply))
            .ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var base_read = base.Deserialize(bytes);
        AirportDecision = (AirportDecision)SerializationHelpers.BytesToInt(bytes, ref base_read);
        // SceneToReply travels as a raw int, so both sides must share the member order of
        // SceneConstants.Scene; for example, 5 is Airfield.
        SceneToReply = (SceneConstants.Scene)SerializationHelpers.BytesToInt(bytes, ref base_read);
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Request decision: {0}. Scene to reply: {1}.", AirportDecision, SceneToReply);
    }
}
