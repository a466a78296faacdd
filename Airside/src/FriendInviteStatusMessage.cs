using System;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Tells a peer how a friend invite changed, along with the name to show.
/// </summary>
public class FriendInviteStatusMessage : CommMessageBase
{
    /// <summary>
    /// Sent as an int, so these members must keep their order on every peer.
    /// </summary>
    public enum InviteStatusType
    {
        Invited,
        Accepted,
        Declined,
        Uninvited
    }

    public InviteStatusType StatusType;
    public string DisplayName;

    public FriendInviteStatusMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public FriendInviteStatusMessage(byte[] bytes) : base(bytes) { }

    /// <summary>
    /// Layout: the 4-byte type, the 4-byte status, then the display name in the string helper's
    /// format.
    /// </summary>
    public override byte[] Serialize()
    {
        byte[] baseBytes = base.Serialize();

        byte[] statusTypeBytes = BitConverter.GetBytes((int)StatusType);
        byte[] displayNameBytes = SerializationHelpers.SerializeToBytes(DisplayName);

        baseBytes = baseBytes.Concat(statusTypeBytes).Concat(displayNameBytes).ToArray();
        return baseBytes;
    }

    /// <summary>
    /// Reads the status before the name, the same order Serialize used.
    /// </summary>
    protected override int Deserialize(byte[] bytes)
    {
        //Read the first 4 bytes as an int, and set it equal to the Message type of this message via an explicit cast.
        var base_read = base.Deserialize(bytes);

        //Convert enum through int
        StatusType = (InviteStatusType)SerializationHelpers.BytesToInt(bytes, ref base_read);
        DisplayName = SerializationHelpers.DeserializeToString(bytes, ref base_read);

        return base_read;
    }
}
