using System;
using System.Linq;

/// <summary>
/// Tells the shard that an NPC finished a job. InteractionType is the job as an int: an
/// AndyController.AndyInteraction or a TillyController.TillyInteraction, depending on
/// MetaInteraction.
/// </summary>
public class NPCInteractionMessage : CommMessageBase
{
    public MetaInteractionsManager.MetaInteraction MetaInteraction;
    public int InteractionType;

    public NPCInteractionMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public NPCInteractionMessage(byte[] bytes) : base(bytes) { }

    public override byte[] Serialize()
    {
        return base.Serialize()
            .Concat(BitConverter.GetBytes((int)MetaInteraction))
            .Concat(BitConverter.GetBytes(InteractionType))
            .ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var base_read = base.Deserialize(bytes);
        MetaInteraction = (MetaInteractionsManager.MetaInteraction)SerializationHelpers.BytesToInt(bytes, ref base_read);
        InteractionType = SerializationHelpers.BytesToInt(bytes, ref base_read);
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("NPC interaction: {0}. Type: {1}.", MetaInteraction, InteractionType);
    }
}
