using System;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Carries the Hercules tug's position, yaw, tow-in and tow-out interaction state, and speed for
/// remote players.
/// </summary>
public class HerculesStateMessage : CommMessageBase
{
    public int SWSCurrentPoint;
    public Vector3 PositionData;
    public Quaternion RotationData;
    public float ElapsedWaitingTimeData;
    public bool HasInteractionStartedData;
    public bool IsWaitingForInteractionData;
    public bool ShowingTowInInteractionData;
    public bool ShowingTowOutInteractionData;
    public float TowInInteractionProgressData;
    public float TowOutInteractionProgressData;
    public float ElapsedInteractionAnimationTimeData;
    public string FsmActiveStateNameData;
    public HerculesState HerculesStateData;
    public float CurrentHerculesSpeed;


    //Constructor used to set message type
    public HerculesStateMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    //Constructor to allow for deserialization
    public HerculesStateMessage(byte[] bytes) : base(bytes) { }

    /// <summary>
    /// The order here differs from both the field declarations and the other vehicle messages.
    /// Deserialize must follow this list, not the declarations.
    /// </summary>
    public override byte[] Serialize()
    {
        byte[] baseBytes = base.Serialize();
        //Serialize each HerculesStateMessage variable into bytes, and combine them into a single Enumerable collection
        var bytesList = baseBytes
                                .Concat(SerializationHelpers.Vector3ToBytes(PositionData))
                                .Concat(BitConverter.GetBytes(RotationData.eulerAngles.y))
                                .Concat(BitConverter.GetBytes(ElapsedWaitingTimeData))
                                .Concat(BitConverter.GetBytes(HasInteractionStartedData))
                                .Concat(BitConverter.GetBytes(IsWaitingForInteractionData))
                                .Concat(BitConverter.GetBytes(ShowingTowInInteractionData))
                                .Concat(BitConverter.GetBytes(ShowingTowOutInteractionData))
                                .Concat(BitConverter.GetBytes(TowInInteractionProgressData))
                                .Concat(BitConverter.GetBytes(TowOutInteractionProgressData))
                                .Concat(BitConverter.GetBytes(ElapsedInteractionAnimationTimeData))
                                .Concat(BitConverter.GetBytes((int)HerculesStateData).Concat(SerializationHelpers.SerializeToBytes(FsmActiveStateNameData)))
                                .Concat(BitConverter.GetBytes(SWSCurrentPoint))
                                .Concat(BitConverter.GetBytes(CurrentHerculesSpeed));
        //Convert Collection into array of bytes and return
        return bytesList.ToArray();
    }

    /// <summary>
    /// Reads in Serialize's order: position, yaw, waiting time, four bools, three floats, state,
    /// name, point, speed.
    /// </summary>
    protected override int Deserialize(byte[] bytes)
    {
        //Read the first 4 bytes as an int, and set it equal to the Message type of this message via an explicit cast.
        var base_read = base.Deserialize(bytes);
        //Read the next bytes as a vector3 and set it to Position.
        PositionData = SerializationHelpers.BytesToVector3(bytes, ref base_read);
        //Read the next 4 bytes as a float representing eulerAngles.y to convert to a quaternion.
        RotationData = Quaternion.AngleAxis(SerializationHelpers.BytesToFloat(bytes, ref base_read), Vector3.up);
        //Deserialize float
        ElapsedWaitingTimeData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Deserialize bool
        HasInteractionStartedData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize bool
        IsWaitingForInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize bool
        ShowingTowInInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize bool
        ShowingTowOutInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize float
        TowInInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Deserialize float
        TowOutInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Deserialize float
        ElapsedInteractionAnimationTimeData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Convert enum through int
        HerculesStateData = (HerculesState)SerializationHelpers.BytesToInt(bytes, ref base_read);
        //Deserialize StateData
        FsmActiveStateNameData = SerializationHelpers.DeserializeToString(bytes, ref base_read);
        //Deserialize SWS point
        SWSCurrentPoint = SerializationHelpers.BytesToInt(bytes, ref base_read);
        //Deserialize Hercules speed
        CurrentHerculesSpeed = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Return the amount of bytes read up to this point.
        return base_read;
    }

    /// <summary>
    /// Debug text only. The formatted fields do not include CurrentHerculesSpeed.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Hercules state. " +
                    "/n 1.Pos: {0}. " +
                    "ElapsedWaitingTime: {1}. " + 
                    " HasInteractionStarted: {2}. " +
                    " IsWaitingForInteraction: {3}. " +
                    " ShowingTowInInteraction: {4}. " + 
                    " ShowingTowOutInteraction: {5}" +
                    "TowInInteractionProgress: {6}. " +
                    " TowOutInteractionProgress: {7}. " + 
                    " ElapsedInteractionAnimationTime: {8}" +
                    "State: {9}. " +
                    "FSM State: {10}. " +
                    "SWS Point {11}",
                    PositionData
                    ,ElapsedWaitingTimeData
                    ,HasInteractionStartedData
                    ,IsWaitingForInteractionData
                    ,ShowingTowInInteractionData
                    ,ShowingTowOutInteractionData
                    ,TowInInteractionProgressData
                    ,TowOutInteractionProgressData
                    ,ElapsedInteractionAnimationTimeData
                    ,HerculesStateData
                    ,FsmActiveStateNameData
                    ,SWSCurrentPoint);
    }
}
