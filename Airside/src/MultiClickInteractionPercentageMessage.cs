/*
 * Wire form of a multi-click progress update. After the base header, Serialize appends Percentage
 * as a 4-byte float and then the interaction as a 4-byte int. Deserialize reads them back in the
 * same order, advancing one shared offset.
 */
using System;
using System.Linq;

/// <summary>
/// How far a shared multi-click interaction has got, from 0 to 1, as the server counted the taps.
/// </summary>
public class MultiClickInteractionPercentageMessage : CommMessageBase
{
    public float Percentage;
    public MultiClickMetaInteraction.MultiClickInteraction MultiClickMetaInteraction;

    public MultiClickInteractionPercentageMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public MultiClickInteractionPercentageMessage(byte[] bytes) : base(bytes) { }

    public override byte[] Serialize()
    {
        // Unlike the meta interaction message, the float comes before the enum here. Changing the
        // order on only one side would shift every later read.
        return base.Serialize()
            .Concat(BitConverter.GetBytes(Percentage))
            .Concat(BitConverter.GetBytes((int)MultiClickMetaInteraction))
            .ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var base_read = base.Deserialize(bytes);
        Percentage = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        MultiClickMetaInteraction = (MultiClickMetaInteraction.MultiClickInteraction)SerializationHelpers.BytesToInt(bytes, ref base_read);
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Multi-click interaction: {0}. Percentage: {1}.", MultiClickMetaInteraction, Percentage);
    }
}
