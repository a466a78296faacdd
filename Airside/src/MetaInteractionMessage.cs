/*
 * Wire form of a meta interaction update. Serialize appends the interaction enum as a 4-byte int
 * after the base header, then the progress as a 4-byte float. Deserialize reads them back in that
 * order from the offset the base returns.
 */
using System;
using System.Linq;

/// <summary>
/// Tells the shard that a player advanced a vehicle's meta interaction, and how far it has got.
/// </summary>
public class MetaInteractionMessage : CommMessageBase
{
    public MetaInteractionsManager.MetaInteraction MetaInteraction;
    public float InteractionProgress;

    public MetaInteractionMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public MetaInteractionMessage(byte[] bytes) : base(bytes) { }

    public override byte[] Serialize()
    {
        // The enum goes before the progress float, and Deserialize depends on this order.
        return base.Serialize()
            .Concat(BitConverter.GetBytes((int)MetaInteraction))
            .Concat(BitConverter.GetBytes(InteractionProgress))
            .ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var base_read = base.Deserialize(bytes);
        // The cast accepts any int, so an unknown interaction value arrives as an undefined enum
        // member rather than failing.
        MetaInteraction = (MetaInteractionsManager.MetaInteraction)SerializationHelpers.BytesToInt(bytes, ref base_read);
        InteractionProgress = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Meta interaction: {0}. Progress: {1}.", MetaInteraction, InteractionProgress);
    }
}
