/*
 * Carries an opaque byte payload tagged with the internal state it updates, so a receiver can
 * route the bytes by StateTarget.
 */
using System;
using System.Linq;

public class UpdateInternalStateMessage : CommMessageBase
{
    /// <summary>
    /// Members travel as their int values (0 and 1), so reordering them changes what a received tag
    /// means.
    /// </summary>
    public enum SerializationForState
    {
        Tilly_Parts,
        LSS_Fuel
    }
    public UpdateInternalStateMessage.SerializationForState StateTarget;
    public byte[] Message;

    public UpdateInternalStateMessage()
    {
        Type = CommUtil.MessageTypeToEnumDictionary[GetType()];
    }

    public UpdateInternalStateMessage(byte[] bytes) : base(bytes)
    {

    }

    public override byte[] Serialize()
    {
        var baseData = base.Serialize();
        // StateTarget goes first as a 4-byte int, then the payload via SerializeByteArray, and
        // Deserialize reads them back in that order.
        return baseData.Concat(BitConverter.GetBytes((int)StateTarget))
            .Concat(Message.SerializeByteArray())
            .ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var currIndex = base.Deserialize(bytes);
        StateTarget = (UpdateInternalStateMessage.SerializationForState)bytes.BytesToInt(ref currIndex);
        Message = bytes.DeserializeByteArray(ref currIndex);
        return currIndex;
    }

    public override string ToString()
    {
        return string.Format("State Updated for : {0} ", StateTarget);
    }
}
