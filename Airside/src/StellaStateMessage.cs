/*
 * Snapshot of Stella's pose, interaction flags and timers, sent between clients as bytes.
 * Serialize appends the fields to the base message data in a fixed wire order that differs from
 * the declaration order. Deserialize must read them back in exactly that order: adding, removing
 * or reordering a field on one side alone shifts every later value.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class StellaStateMessage : CommMessageBase
{
    public Vector3 PositionData;
    /// <summary>
    /// Only the yaw is transmitted, so any pitch or roll set here is lost on the receiving side.
    /// </summary>
    public Quaternion RotationData;

    public bool IsWaitingForInteractionData;
    public bool HasInteractionStartedData;

    // Broken
    public bool ShowingBrokenInteractionData;
    /// <summary>
    /// Despite sitting under the Broken heading, this value goes on the wire right after
    /// ShowingBrokenInteractionData and before BrokenInteractionProgressData.
    /// </summary>
    public float EmbarkInteractionProgressData;
    public float BrokenInteractionProgressData;

    // Embark
    public bool ShowingEmbarkingInteractionData;

    // Disembark
    public bool ShowingDisembarkInteractionData;
    public float DisembarkInteractionProgressData;

    public StellaState StellaStateData;
    public string FsmActiveStateNameData;
    public int SWSCurrentPoint;

    public float ElapsedWaitingTimeData;
    public float ElapsedInteractionAnimationTimeData;
    public float PassengersTimerData;

    public StellaStateMessage()
    {
        Type = CommUtil.MessageTypeToEnumDictionary[GetType()];
    }

    public StellaStateMessage(byte[] bytes) : base(bytes)
    {

    }
    public override byte[] Serialize()
    {
        var baseData = base.Serialize();
        var stateData = PositionData.Vector3ToBytes()
            .Concat(BitConverter.GetBytes(RotationData.eulerAngles.y))
            .Concat(BitConverter.GetBytes(IsWaitingForInteractionData))
            .Concat(BitConverter.GetBytes(ShowingBrokenInteractionData))
            .Concat(BitConverter.GetBytes(EmbarkInteractionProgressData))
            .Concat(BitConverter.GetBytes(BrokenInteractionProgressData))
            .Concat(BitConverter.GetBytes(ShowingEmbarkingInteractionData))
            .Concat(BitConverter.GetBytes(ShowingDisembarkInteractionData))
            .Concat(BitConverter.GetBytes(DisembarkInteractionProgressData))
            .Concat(BitConverter.GetBytes((int)StellaStateData))
            .Concat(FsmActiveStateNameData.SerializeToBytes())
            .Concat(BitConverter.GetBytes(SWSCurrentPoint))
            .Concat(BitConverter.GetBytes(ElapsedWaitingTimeData))
            .Concat(BitConverter.GetBytes(ElapsedInteractionAnimationTimeData))
            .Concat(BitConverter.GetBytes(PassengersTimerData))
            .Concat(BitConverter.GetBytes(HasInteractionStartedData));
        return baseData.Concat(stateData).ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var startIndex = base.Deserialize(bytes);

        PositionData = bytes.BytesToVector3(ref startIndex);
        // The rotation is rebuilt from the single yaw angle about Vector3.up, which mirrors the
        // eulerAngles.y written in Serialize.
        RotationData = Quaternion.AngleAxis(bytes.BytesToFloat(ref startIndex), Vector3.up);
        IsWaitingForInteractionData = bytes.BytesToBool(ref startIndex);
        ShowingBrokenInteractionData = bytes.BytesToBool(ref startIndex);
        EmbarkInteractionProgressData = bytes.BytesToFloat(ref startIndex);
        BrokenInteractionProgressData = bytes.BytesToFloat(ref startIndex);
        ShowingEmbarkingInteractionData = bytes.BytesToBool(ref startIndex);
        ShowingDisembarkInteractionData = bytes.BytesToBool(ref startIndex);
        DisembarkInteractionProgressData = bytes.BytesToFloat(ref startIndex);
        StellaStateData = (StellaState)bytes.BytesToInt(ref startIndex);
        FsmActiveStateNameData = bytes.DeserializeToString(ref startIndex);
        SWSCurrentPoint = bytes.BytesToInt(ref startIndex);
        ElapsedWaitingTimeData = bytes.BytesToFloat(ref startIndex);
        ElapsedInteractionAnimationTimeData = bytes.BytesToFloat(ref startIndex);
        PassengersTimerData = bytes.BytesToFloat(ref startIndex);
        // Read last because Serialize appends it last, even though it is declared near the top.
        HasInteractionStartedData = bytes.BytesToBool(ref startIndex);
        return startIndex;
    }

    public override string ToString()
    {
        // The placeholders are not in argument order: {7} to {14} pick the flags and progress
        // values, which follow the timers in the argument list. Inserting an argument shifts every
        // index after it.
        return string.Format("Stella state. Pos: {0}. State: {1}. Is Waiting for interaction: {7}, HasInteractionStarted: {14}. Broken {8},{9}. Embark {10},{11}. Disembark {12},{13}. FsmStateName: {2}." +
                             "Current Point {3}. Elapsed Time {4}. Elapsed Animation Time {5}. Passengers Time Remaining {6}", PositionData, StellaStateData, FsmActiveStateNameData, SWSCurrentPoint, ElapsedWaitingTimeData, ElapsedInteractionAnimationTimeData, PassengersTimerData, IsWaitingForInteractionData, ShowingBrokenInteractionData, BrokenInteractionProgressData, ShowingEmbarkingInteractionData, EmbarkInteractionProgressData, ShowingDisembarkInteractionData, DisembarkInteractionProgressData, HasInteractionStartedData);
    }
}
