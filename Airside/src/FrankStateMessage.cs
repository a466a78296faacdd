using System;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Carries the Frank vehicle's position, yaw, interaction flags and progress for remote players.
/// </summary>
public class FrankStateMessage : CommMessageBase
{
    public Vector3 PositionData;
    public Quaternion RotationData;
    public bool IsWaitingForInteractionData;
    public bool HasInteractionStartedData;
    public bool ShowingFoodInteractionData;
    public float FoodInteractionProgressData;
    public bool ShowingBrokenInteractionData;
    public float BrokenInteractionProgressData;
    public FrankState FrankStateData;
    public string FsmActiveStateNameData;
    public int SWSCurrentPoint;
    public float ElapsedWaitingTimeData;
    public float ElapsedInteractionAnimationTimeData;

	//Constructor used to set message type
	public FrankStateMessage()
    {
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

	//Constructor to allow for deserialization
	public FrankStateMessage(byte[] bytes) : base(bytes) { }

	/// <summary>
	/// The write order differs from the field declaration order. HasInteractionStartedData goes
	/// last, and Deserialize reads it last to match. Keep the two lists in step.
	/// </summary>
	public override byte[] Serialize()
    {
        byte[] baseBytes = base.Serialize();
        //Serialize each FrankStateMessage variable into bytes, and combine them into a single Enumerable collection
        var bytesList = baseBytes
                                .Concat(SerializationHelpers.Vector3ToBytes(PositionData))
                                .Concat(BitConverter.GetBytes(RotationData.eulerAngles.y))
                                .Concat(BitConverter.GetBytes(IsWaitingForInteractionData))
                                .Concat(BitConverter.GetBytes(ShowingFoodInteractionData))
                                .Concat(BitConverter.GetBytes(FoodInteractionProgressData))
                                .Concat(BitConverter.GetBytes(ShowingBrokenInteractionData))
                                .Concat(BitConverter.GetBytes(BrokenInteractionProgressData))
                                .Concat(BitConverter.GetBytes((int)FrankStateData).Concat(SerializationHelpers.SerializeToBytes(FsmActiveStateNameData)))
                                .Concat(BitConverter.GetBytes(SWSCurrentPoint))
                                .Concat(BitConverter.GetBytes(ElapsedWaitingTimeData))
                                .Concat(BitConverter.GetBytes(ElapsedInteractionAnimationTimeData))
                                .Concat(BitConverter.GetBytes(HasInteractionStartedData));
        //Convert Collection into array of bytes and return
        return bytesList.ToArray();
    }

    /// <summary>
    /// Mirrors Serialize field for field. A mismatch silently shifts every following value.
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
        ShowingFoodInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize float
        FoodInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Deserialize bool
        ShowingBrokenInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        //Deserialize float
        BrokenInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        //Convert enum through int
        FrankStateData = (FrankState)SerializationHelpers.BytesToInt(bytes, ref base_read);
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
        return string.Format("Frank state. Pos: {0}. State: {1}. FsmStateName: {2}. Food: {3},{4}. Broken: {5},{6}. Interaction: {7} Started: {11}. CurrentPoint {8}.Elapsed Time {9}. Elapsed Animation Time {10}",
                   PositionData, FrankStateData, FsmActiveStateNameData, ShowingFoodInteractionData, FoodInteractionProgressData, ShowingBrokenInteractionData, 
                   BrokenInteractionProgressData, IsWaitingForInteractionData, SWSCurrentPoint, ElapsedWaitingTimeData, ElapsedInteractionAnimationTimeData, HasInteractionStartedData);
    }
}
