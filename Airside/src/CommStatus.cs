/*
 * Status payloads exchanged between clients as flat byte arrays. The base writes a 4-byte type
 * code, and each subclass appends its own fields and reads them back in the same order, starting
 * from the offset the base returns. Building a status from bytes runs the overriding Deserialize
 * from inside the base constructor, before the subclass constructor body, so any property that
 * body assigns overwrites the value just read.
 */
using System;
using System.Linq;
using UnityEngine;

public class CommStatusBase
{
    protected CommStatusBase()
    {
    }

    public CommStatusBase(byte[] bytes)
    {
        Deserialize(bytes);
    }

    public CommUtil.CommStatusType Type { get; protected set; }

    public virtual byte[] Serialize()
    {
        return BitConverter.GetBytes((int)Type);
    }

    protected virtual int Deserialize(byte[] bytes)
    {
        var startIndex = 0;
        // Returns the offset just past the type code, which is where a subclass's Deserialize
        // continues reading.
        Type = (CommUtil.CommStatusType)bytes.BytesToInt(ref startIndex);
        return startIndex;
    }
}


public class FriendStatus : CommStatusBase
{
    public FriendStatus()
    {
        Type = CommUtil.StatusTypeToEnumDictionary[GetType()];
    }

    public FriendStatus(byte[] bytes) : base(bytes)
    {
    }

    public CommConstants.Status Status { get; set; }

    public SceneConstants.Environment EnvironmentName { get; set; }

    public SceneConstants.Shard ShardName { get; set; }

    public SceneConstants.Scene RoomName { get; set; }

    public float RoomFullnessPercentage { get; set; }

    public DateTime PlayerSince { get; set; }

    public CharacterVisualData CharacterVisualData { get; set; }

    public bool IsMember { get; set; }

    public override byte[] Serialize()
    {
        var baseData = base.Serialize();
        var status = BitConverter.GetBytes((int)Status);
        var envName = BitConverter.GetBytes((int)EnvironmentName);
        var shardName = BitConverter.GetBytes((int)ShardName);
        var roomName = BitConverter.GetBytes((int)RoomName);
        var fullPercent = BitConverter.GetBytes(RoomFullnessPercentage);
        // The date travels only as its 8-byte tick count, so the DateTime rebuilt on the other
        // side has an Unspecified Kind.
        var playerSince = BitConverter.GetBytes(PlayerSince.Ticks);
        var charVisual = CharacterVisualData.SerializeToBytes();
        var isMember = BitConverter.GetBytes(IsMember);
        return baseData.Concat(status).Concat(envName).Concat(shardName).Concat(roomName).Concat(fullPercent).Concat(playerSince).Concat(charVisual).Concat(isMember).ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var startIndex = base.Deserialize(bytes);
        Status = (CommConstants.Status)bytes.BytesToInt(ref startIndex);
        EnvironmentName = (SceneConstants.Environment)bytes.BytesToInt(ref startIndex);
        ShardName = (SceneConstants.Shard)bytes.BytesToInt(ref startIndex);
        RoomName = (SceneConstants.Scene)bytes.BytesToInt(ref startIndex);
        RoomFullnessPercentage = bytes.BytesToFloat(ref startIndex);
        PlayerSince = new DateTime(bytes.BytesToLong(ref startIndex));
        // Inside this class, the bare name CharacterVisualData refers to the property, so global::
        // is needed to reach the type's static method.
        CharacterVisualData = global::CharacterVisualData.DeserializeFromBytes(bytes, ref startIndex);
        IsMember = bytes.BytesToBool(ref startIndex);
        return startIndex;
    }
}

public class OnlineStatus : CommStatusBase
{
    public OnlineStatus()
    {
        PingReply = false;
    }

    public OnlineStatus(byte[] bytes) : base(bytes)
    {
        // This runs after the base constructor has already read Type from the bytes, and it
        // replaces that value with the one from the lookup table.
        Type = CommUtil.StatusTypeToEnumDictionary[GetType()];
    }

    public bool PingReply { get; set; }

    public override byte[] Serialize()
    {
        var baseData = base.Serialize();
        var ping = BitConverter.GetBytes(PingReply);
        return baseData.Concat(ping).ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var startIndex = base.Deserialize(bytes);
        PingReply = bytes.BytesToBool(ref startIndex);
        return startIndex;
    }
}
