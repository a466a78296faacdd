using System;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Carries the Gallon vehicle's position, yaw, fuelling and broken-interaction state for remote
/// players.
/// </summary>
public class GallonStateMessage : CommMessageBase
{
    public Vector3 PositionData;
    public Quaternion RotationData;
    public bool HasInteractionStartedData;
    public bool IsWaitingForInteractionData;
    public bool ShowingFuelingInteractionData;
    public float FuelingInteractionProgressData;
    public bool ShowingBrokenInteractionData;
    public float BrokenInteractionProgressData;
    public GallonState GallonStateData;
    public string FsmActiveStateNameData;
    public int SWSCurrentPoint;
    public float ElapsedWaitingTimeData;
    public float ElapsedInteractionAnimationTimeData;

    //Constructor used to set message type
    public GallonStateMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    //Constructor to allow for deserialization
    public GallonStateMessage(byte[] bytes) : base(bytes) { }

    /// <summary>
    /// The same layout pattern as FrankStateMessage. HasInteractionStartedData is written last
    /// despite its declaration position. Deserialize must keep this exact order.
    /// </summary>
    public override byte[] Serialize()
    {
        byte[] baseBytes = base.Serialize();
        //Serialize each GallonStateMessage variable into bytes, and combine them into a single Enumerable collection
        var bytesList = baseBytes
                                .Concat(SerializationHelpers.Vector3ToBytes(PositionData))
                                .Concat(BitConverter.GetBytes(RotationData.eulerAngles.y))
                                .Concat(BitConverter.GetBytes(IsWaitingForInteractionData))
                                .Concat(BitConverter.GetBytes(ShowingFuelingInteractionData))
                                .Concat(BitConverter.GetBytes(FuelingInteractionProgressData))
                                .Concat(BitConverter.GetBytes(ShowingBrokenInteractionData))
                                .Concat(BitConverter.GetBytes(BrokenInteractionProgressData))
                                .Concat(BitConverter.GetBytes((int)GallonStateData).Concat(SerializationHelpers.SerializeToBytes(FsmActiveStateNameData)))
                                .Concat(BitConverter.GetBytes(SWSCurrentPoint))
                                .Concat(BitConverter.GetBytes(ElapsedWaitingTimeData))
                                .Concat(BitConverter.GetBytes(ElapsedInteractionAnimationTimeData))
                                .Concat(BitConverter.GetBytes(HasInteractionStartedData));
        //Convert Collection into array of bytes and return
        return bytesList.ToArray();
    }

    /// <summary>
    /// Mirrors Serialize exactly. Each read advances base_read by the bytes it consumed.
    /// </summary>
    protected override int Deserialize(byte[] bytes)
    {
        //Read the first 4 bytes as an int, and set it equal to the Message type of this message via an explicit cast.
        var base_read = base.Deserialize(bytes);
        //Read the next bytes as a vector3 and set it to Position.
        PositionData = SerializationHelpers.BytesToVector3(bytes, ref base_read);
        //Read the next 4 bytes as a float representing eulerAngles.y to convert to a quaternion.
        RotationData = Quaternion.AngleAxis(SerializationHelpers.BytesToFloat(bytes, ref base_read), Vector3.up);
        //Deserialize bool
        IsWaitingForInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize bool
        ShowingFuelingInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize float
        FuelingInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Deserialize bool
        ShowingBrokenInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize float
        BrokenInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Convert enum through int
        GallonStateData = (GallonState)SerializationHelpers.BytesToInt(bytes, ref base_read);
        //Deserialize StateData
        FsmActiveStateNameData = SerializationHelpers.DeserializeToString(bytes, ref base_read);
        //Deserialize SWS point
        SWSCurrentPoint = SerializationHelpers.BytesToInt(bytes, ref base_read);
        //Deserialize Interaction Waiting Time
        ElapsedWaitingTimeData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Deserialize Interaction Animation Time
        ElapsedInteractionAnimationTimeData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Deserialize has iteraction started flag
        HasInteractionStartedData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Return the amount of bytes read up to this point.
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Gallon state. Pos: {0}. State: {1}. FsmStateName: {2}. Fueling: {3},{4}. Broken: {5},{6}. Interaction: {7}, Started: {11}. CurrentPoint {8}.Elapsed Time {9}. Elapsed Animation Time {10}",
                   PositionData, GallonStateData, FsmActiveStateNameData, ShowingFuelingInteractionData, FuelingInteractionProgressData, ShowingBrokenInteractionData, 
                   BrokenInteractionProgressData, IsWaitingForInteractionData, SWSCurrentPoint, ElapsedWaitingTimeData, ElapsedInteractionAnimationTimeData, HasInteractionStartedData);
    }
}
