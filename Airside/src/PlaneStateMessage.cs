using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// A plane's pose, doors, animation mode and state, sent by the master client to a player who
/// joins during the landing flow. The plane pitches on take-off and landing, so the full rotation
/// is sent. PlanePhotonId tells the receivers which plane it is about.
/// </summary>
public class PlaneStateMessage : CommMessageBase
{
    public Vector3 Position;
    public Quaternion Rotation;
    public bool ShouldFollow;
    public bool CargoDoorOpen;
    public bool PassengerDoorOpen;
    public bool IsRootMotion;
    public PlaneState CurrentPlaneState;
    public GameConstants.PlanePhotonId PlanePhotonId;

    public PlaneStateMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    public PlaneStateMessage(byte[] bytes) : base(bytes) { }

    /// <summary>
    /// Deserialize reads the fields back in this exact order.
    /// </summary>
    public override byte[] Serialize()
    {
        return base.Serialize()
            .Concat(SerializationHelpers.Vector3ToBytes(Position))
            .Concat(BitConverter.GetBytes(Rotation.x))
            .Concat(BitConverter.GetBytes(Rotation.y))
            .Concat(BitConverter.GetBytes(Rotation.z))
            .Concat(BitConverter.GetBytes(Rotation.w))
            .Concat(BitConverter.GetBytes(ShouldFollow))
            .Concat(BitConverter.GetBytes(CargoDoorOpen))
            .Concat(BitConverter.GetBytes(PassengerDoorOpen))
            .Concat(BitConverter.GetBytes(IsRootMotion))
            .Concat(BitConverter.GetBytes((int)CurrentPlaneState))
            .Concat(BitConverter.GetBytes((int)PlanePhotonId))
            .ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var base_read = base.Deserialize(bytes);
        Position = SerializationHelpers.BytesToVector3(bytes, ref base_read);
        float x = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        float y = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        float z = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        float w = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        Rotation = new Quaternion(x, y, z, w);
        ShouldFollow = SerializationHelpers.BytesToBool(bytes, ref base_read);
        CargoDoorOpen = SerializationHelpers.BytesToBool(bytes, ref base_read);
        PassengerDoorOpen = SerializationHelpers.BytesToBool(bytes, ref base_read);
        IsRootMotion = SerializationHelpers.BytesToBool(bytes, ref base_read);
        CurrentPlaneState = (PlaneState)SerializationHelpers.BytesToInt(bytes, ref base_read);
        PlanePhotonId = (GameConstants.PlanePhotonId)SerializationHelpers.BytesToInt(bytes, ref base_read);
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Plane state. Plane: {0}. State: {1}. Pos: {2}. Rot: {3}. Follow: {4}. Cargo door: {5}. Passenger door: {6}. Root motion: {7}.",
                   PlanePhotonId, CurrentPlaneState, Position, Rotation.eulerAngles, ShouldFollow, CargoDoorOpen, PassengerDoorOpen, IsRootMotion);
    }
}
