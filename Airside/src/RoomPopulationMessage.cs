/*
 * Wire form of a room's fullness report. After the base header, Serialize appends PercentageFull
 * as a 4-byte float and then Shard and Scene as 4-byte ints, 12 payload bytes in all. Deserialize
 * reads them back in that order.
 */
using System;
using System.Linq;

/// <summary>
/// A room's answer to a RequestPopulationMessage: how full the room of the given shard and scene is,
/// from 0 to 1.
/// </summary>
public class RoomPopulationMessage : CommMessageBase
{
    public float PercentageFull;
    public SceneConstants.Shard Shard;
    public SceneConstants.Scene Scene;

    public RoomPopulationMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public RoomPopulationMessage(byte[] bytes) : base(bytes) { }

    public override byte[] Serialize()
    {
        return base.Serialize()
            .Concat(BitConverter.GetBytes(PercentageFull))
            .Concat(BitConverter.GetBytes((int)Shard))
            .Concat(BitConverter.GetBytes((int)Scene))
            .ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var base_read = base.Deserialize(bytes);
        PercentageFull = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        Shard = (SceneConstants.Shard)SerializationHelpers.BytesToInt(bytes, ref base_read);
        // Shard and Scene are raw ints whose meaning depends on the member order of the
        // SceneConstants enums; for example, Shard 1 with Scene 3 is Alpha's Workshop.
        Scene = (SceneConstants.Scene)SerializationHelpers.BytesToInt(bytes, ref base_read);
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Room population. Shard: {0}. Scene: {1}. Full: {2}.", Shard, Scene, PercentageFull);
    }
}
