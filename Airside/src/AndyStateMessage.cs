using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Carries the state of the Andy worker, and of the trunk that travels with him, for a remote
/// player.
/// </summary>
public class AndyStateMessage : CommMessageBase
{
    public Vector3 Position;
    public Quaternion Rotation;
    public string FsmActiveStateName;
    public AndyController.AndyInteraction CurrentJob;
    public List<AndyController.AndyInteraction> JobList;
    public bool AndyIsMounted;
    public int SWSCurrentPointData;
    public Vector3 PositionTrunk;
    public Quaternion RotationTrunk;
    public int SWSCurrentPointTrunkData;
    public SceneConstants.Scene CurrentAndyScene;

	//Constructor used to set message type
	public AndyStateMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

	//Constructor to allow for deserialization
	public AndyStateMessage(byte[] bytes) : base(bytes) { }

	/// <summary>
	/// Field order must mirror Deserialize. Both rotations go out as yaw only, so any pitch or roll
	/// is lost on the receiver.
	/// </summary>
	public override byte[] Serialize()
    {
        byte[] baseBytes = base.Serialize();
        //Serialize each AndyStateMessage variable into bytes, and combine them into a single Enumerable collection
        var bytesList = baseBytes
                                .Concat(SerializationHelpers.Vector3ToBytes(Position))
                                .Concat(BitConverter.GetBytes(Rotation.eulerAngles.y))
                                .Concat(SerializationHelpers.SerializeToBytes(FsmActiveStateName))
                                .Concat(BitConverter.GetBytes((int)CurrentJob))
                                .Concat(SerializationHelpers.EnumListToBytes(JobList))
                                .Concat(BitConverter.GetBytes(AndyIsMounted))
                                .Concat(BitConverter.GetBytes(SWSCurrentPointData))
                                .Concat(SerializationHelpers.Vector3ToBytes(PositionTrunk))
                                .Concat(BitConverter.GetBytes(RotationTrunk.eulerAngles.y))
                                .Concat(BitConverter.GetBytes(SWSCurrentPointTrunkData))
                                .Concat(BitConverter.GetBytes((int)CurrentAndyScene));

        // Logs every send, which formats the whole message through ToString, including
        // JobList.Count.
        TORBENIADebug.Log(string.Format("Serialized Andy State. {0}", this));
        //Convert Collection into array of bytes and return
        return bytesList.ToArray();
    }

    /// <summary>
    /// Reads in the exact order Serialize wrote. Each helper advances base_read past the bytes it
    /// consumed.
    /// </summary>
    protected override int Deserialize(byte[] bytes)
    {
        //Read the first 4 bytes as an int, and set it equal to the Message type of this message via an explicit cast.
        var base_read = base.Deserialize(bytes);
        //Read the next bytes as a vector3 and set it to Position.
        Position = SerializationHelpers.BytesToVector3(bytes, ref base_read);
        //Read the next 4 bytes as a float representing eulerAngles.y to convert to a quaternion.
        Rotation = Quaternion.AngleAxis(SerializationHelpers.BytesToFloat(bytes, ref base_read), Vector3.up);
        //Deserialize string
        FsmActiveStateName = SerializationHelpers.DeserializeToString(bytes, ref base_read);
        //Convert enum through int 
        CurrentJob = (AndyController.AndyInteraction)SerializationHelpers.BytesToInt(bytes, ref base_read);
        //Converts an array of bytes into an List of enums.
        JobList = SerializationHelpers.BytesToEnumList<AndyController.AndyInteraction>(bytes, ref base_read);
        //Deserialize bool
        AndyIsMounted = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize SWS point
        SWSCurrentPointData = SerializationHelpers.BytesToInt(bytes, ref base_read);
        //Read the next bytes as a vector3 and set it to PositionTrunk.
        PositionTrunk = SerializationHelpers.BytesToVector3(bytes, ref base_read);
        //Read the next 4 bytes as a float representing eulerAngles.y to convert to a quaternion.
        RotationTrunk = Quaternion.AngleAxis(SerializationHelpers.BytesToFloat(bytes, ref base_read), Vector3.up);
        //Deserialize SWS point
        SWSCurrentPointTrunkData = SerializationHelpers.BytesToInt(bytes, ref base_read);
        //Deserialize current scene
        CurrentAndyScene = (SceneConstants.Scene)SerializationHelpers.BytesToInt(bytes, ref base_read);
        //Return the amount of bytes read up to this point.
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Andy state. Transform : {0}, {1}. FSM : {2}. Jobs: {3} - {4}. Mounted: {5}. SWSPoint: {6}",
                   Position, Rotation, FsmActiveStateName, CurrentJob, JobList.Count, AndyIsMounted, SWSCurrentPointData);
    }
}
