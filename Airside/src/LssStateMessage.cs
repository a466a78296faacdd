/*
 * Turns a snapshot of the baggage vehicles into a flat byte array and back again. Serialize
 * appends each field, encoded with BitConverter or a SerializationHelpers call, after the bytes
 * from CommMessageBase.Serialize. Deserialize starts at the offset the base returns and moves one
 * shared read offset through SerializationHelpers, with one call per field. Both methods must list
 * the fields in the same order and with matching types, because each read takes whatever sits at
 * the current offset: swapping two bools on one side only shifts every later value. A new field
 * must be added at the same place in both methods, and in ToString if it should appear in logs.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The state of Lifty with Shifty and Swifty (poses, anchoring, path points, interactions, fuel and
/// maintenance), sent by the master client to a player who joins during the landing flow. The
/// vehicles only turn about the vertical axis, so each rotation is sent as its yaw, as in
/// GallonStateMessage.
/// </summary>
public class LssStateMessage : CommMessageBase
{
    /// <summary>
    /// The pose of the vehicle the message is about, then Shifty's and Swifty's. Only the yaw of
    /// each rotation is sent, so each rotation arrives as a pure turn about Vector3.up.
    /// </summary>
    public Vector3 PositionData;
    public Quaternion RotationData;
    public Vector3 ShiftyPositionData;
    public Quaternion ShiftyRotationData;
    public Vector3 SwiftyPositionData;
    public Quaternion SwiftyRotationData;

    /// <summary>
    /// Whether Shifty and Swifty are anchored, written as one byte each by
    /// BitConverter.GetBytes(bool).
    /// </summary>
    public bool IsShiftyAnchored;
    public bool IsSwiftyAnchored;

    /// <summary>
    /// The current point index on each vehicle's path, in the same vehicle order as the poses, four
    /// bytes each.
    /// </summary>
    public int SWSCurrentPoint;
    public int ShiftySWSCurrentPoint;
    public int SwiftySWSCurrentPoint;

    public bool IsWaitingForInteractionData;

    /// <summary>
    /// The progress of each interaction. ToString pairs each value with its matching Showing flag
    /// below.
    /// </summary>
    public float BrokenInteractionProgressData;
    public float LssLoadingInteractionProgressData;
    public float LssUnloadingInteractionProgressData;
    public float PlaneLoadingInteractionProgressData;
    public float PlaneUnloadingInteractionProgressData;
    public float FuellingInteractionProgressData;
    public float MaintenanceInteractionProgressData;

    public bool ShowingBrokenInteractionData;
    public bool ShowingRefuellingInteractionData;
    public bool ShowingLssLoadingInteractionData;
    public bool ShowingLssUnloadingInteractionData;
    public bool ShowingMaintainanceInteractionData;
    public bool ShowingPlaneLoadingInteractionData;
    public bool ShowingPlaneUnloadingInteractionData;

    /// <summary>
    /// Written as its int value, so any combination of LssState bits survives the round trip; the
    /// highest bit used is 1 &lt;&lt; 20, well inside an int.
    /// </summary>
    public LssState LssStateData;
    public string FsmActiveStateNameData;
    public float FuelStateData;
    public float MaintenanceStateData;
    public float LSSTimer;
    public bool NavMeshAgentEnabled;

    public LssStateMessage()
    {
        // Use this form to build a message to send. It tags the message with the type registered
        // for LssStateMessage, so the class must have an entry in
        // CommUtil.MessageTypeToEnumDictionary.
        Type = (CommUtil.MessageTypeToEnumDictionary[GetType()]);
    }

    /// <summary>
    /// Use this form on receipt; reading the bytes is left to the CommMessageBase constructor.
    /// </summary>
    public LssStateMessage(byte[] bytes) : base(bytes) { }

    /// <summary>
    /// The fields are written in declaration order; Deserialize reads them back in the same order.
    /// </summary>
    public override byte[] Serialize()
    {
        var bytesList = base.Serialize()
            .Concat(SerializationHelpers.Vector3ToBytes(PositionData))
            .Concat(BitConverter.GetBytes(RotationData.eulerAngles.y))
            .Concat(SerializationHelpers.Vector3ToBytes(ShiftyPositionData))
            .Concat(BitConverter.GetBytes(ShiftyRotationData.eulerAngles.y))
            .Concat(SerializationHelpers.Vector3ToBytes(SwiftyPositionData))
            .Concat(BitConverter.GetBytes(SwiftyRotationData.eulerAngles.y))
            .Concat(BitConverter.GetBytes(IsShiftyAnchored))
            .Concat(BitConverter.GetBytes(IsSwiftyAnchored))
            .Concat(BitConverter.GetBytes(SWSCurrentPoint))
            .Concat(BitConverter.GetBytes(ShiftySWSCurrentPoint))
            .Concat(BitConverter.GetBytes(SwiftySWSCurrentPoint))
            .Concat(BitConverter.GetBytes(IsWaitingForInteractionData))
            .Concat(BitConverter.GetBytes(BrokenInteractionProgressData))
            .Concat(BitConverter.GetBytes(LssLoadingInteractionProgressData))
            .Concat(BitConverter.GetBytes(LssUnloadingInteractionProgressData))
            .Concat(BitConverter.GetBytes(PlaneLoadingInteractionProgressData))
            .Concat(BitConverter.GetBytes(PlaneUnloadingInteractionProgressData))
            .Concat(BitConverter.GetBytes(FuellingInteractionProgressData))
            .Concat(BitConverter.GetBytes(MaintenanceInteractionProgressData))
            .Concat(BitConverter.GetBytes(ShowingBrokenInteractionData))
            .Concat(BitConverter.GetBytes(ShowingRefuellingInteractionData))
            .Concat(BitConverter.GetBytes(ShowingLssLoadingInteractionData))
            .Concat(BitConverter.GetBytes(ShowingLssUnloadingInteractionData))
            .Concat(BitConverter.GetBytes(ShowingMaintainanceInteractionData))
            .Concat(BitConverter.GetBytes(ShowingPlaneLoadingInteractionData))
            .Concat(BitConverter.GetBytes(ShowingPlaneUnloadingInteractionData))
            .Concat(BitConverter.GetBytes((int)LssStateData))
            .Concat(SerializationHelpers.SerializeToBytes(FsmActiveStateNameData))
            .Concat(BitConverter.GetBytes(FuelStateData))
            .Concat(BitConverter.GetBytes(MaintenanceStateData))
            .Concat(BitConverter.GetBytes(LSSTimer))
            .Concat(BitConverter.GetBytes(NavMeshAgentEnabled));
        // Concat only chains the parts; ToArray copies them into one array in the order listed.
        return bytesList.ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        // The offset just past the base fields. Each helper below reads at this offset and moves
        // it on by the bytes it consumed.
        var base_read = base.Deserialize(bytes);
        PositionData = SerializationHelpers.BytesToVector3(bytes, ref base_read);
        // Rebuilds the rotation from the yaw alone, to match the single float Serialize wrote.
        RotationData = Quaternion.AngleAxis(SerializationHelpers.BytesToFloat(bytes, ref base_read), Vector3.up);
        ShiftyPositionData = SerializationHelpers.BytesToVector3(bytes, ref base_read);
        ShiftyRotationData = Quaternion.AngleAxis(SerializationHelpers.BytesToFloat(bytes, ref base_read), Vector3.up);
        SwiftyPositionData = SerializationHelpers.BytesToVector3(bytes, ref base_read);
        SwiftyRotationData = Quaternion.AngleAxis(SerializationHelpers.BytesToFloat(bytes, ref base_read), Vector3.up);
        IsShiftyAnchored = SerializationHelpers.BytesToBool(bytes, ref base_read);
        IsSwiftyAnchored = SerializationHelpers.BytesToBool(bytes, ref base_read);
        SWSCurrentPoint = SerializationHelpers.BytesToInt(bytes, ref base_read);
        ShiftySWSCurrentPoint = SerializationHelpers.BytesToInt(bytes, ref base_read);
        SwiftySWSCurrentPoint = SerializationHelpers.BytesToInt(bytes, ref base_read);
        IsWaitingForInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        BrokenInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        LssLoadingInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        LssUnloadingInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        PlaneLoadingInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        PlaneUnloadingInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        FuellingInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        MaintenanceInteractionProgressData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        ShowingBrokenInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        ShowingRefuellingInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        ShowingLssLoadingInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        ShowingLssUnloadingInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        ShowingMaintainanceInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        ShowingPlaneLoadingInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        ShowingPlaneUnloadingInteractionData = SerializationHelpers.BytesToBool(bytes, ref base_read);
        // Cast back without a range check, so any bits this build does not define stay set.
        LssStateData = (LssState)SerializationHelpers.BytesToInt(bytes, ref base_read);
        // The only field that goes through SerializeToBytes and DeserializeToString; both methods
        // must keep it between LssStateData and FuelStateData.
        FsmActiveStateNameData = SerializationHelpers.DeserializeToString(bytes, ref base_read);
        FuelStateData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        MaintenanceStateData = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        LSSTimer = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        NavMeshAgentEnabled = SerializationHelpers.BytesToBool(bytes, ref base_read);
        // Returns the offset just past NavMeshAgentEnabled, the last field written.
        return base_read;
    }

    public override string ToString()
    {
        // For logs only. It leaves out the rotations and the Shifty and Swifty positions, and
        // prints each interaction as its Showing flag followed by its progress.
        return string.Format("Lss state. Pos: {0}. State: {1}. FsmStateName: {2}. Anchored Shifty/Swifty: {3}/{4}. Points: {5}/{6}/{7}. Waiting: {8}. Broken: {9},{10}. Refuelling: {11},{12}. Maintenance: {13},{14}. Lss loading: {15},{16}. Lss unloading: {17},{18}. Plane loading: {19},{20}. Plane unloading: {21},{22}. Fuel: {23}. Maintenance state: {24}. Timer: {25}. NavMeshAgent: {26}",
                   PositionData, LssStateData, FsmActiveStateNameData, IsShiftyAnchored, IsSwiftyAnchored, SWSCurrentPoint, ShiftySWSCurrentPoint, SwiftySWSCurrentPoint,
                   IsWaitingForInteractionData, ShowingBrokenInteractionData, BrokenInteractionProgressData, ShowingRefuellingInteractionData, FuellingInteractionProgressData,
                   ShowingMaintainanceInteractionData, MaintenanceInteractionProgressData, ShowingLssLoadingInteractionData, LssLoadingInteractionProgressData,
                   ShowingLssUnloadingInteractionData, LssUnloadingInteractionProgressData, ShowingPlaneLoadingInteractionData, PlaneLoadingInteractionProgressData,
                   ShowingPlaneUnloadingInteractionData, PlaneUnloadingInteractionProgressData, FuelStateData, MaintenanceStateData, LSSTimer, NavMeshAgentEnabled);
    }
}
