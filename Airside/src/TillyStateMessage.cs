/*
 * Snapshot of Tilly's pose, state-machine state, job queue, waypoint and used part indices,
 * written after the base message bytes and read back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TillyStateMessage : CommMessageBase
{
    public Vector3 Position;
    public Quaternion Rotation;
    public string FsmActiveStateName;

    public List<TillyController.TillyInteraction> JobList;
    public TillyController.TillyInteraction CurrentJob;

    public int SWSCurrentPointData;
    public List<int> UsedPartsIndices;

    public TillyStateMessage()
    {
        Type = CommUtil.MessageTypeToEnumDictionary[GetType()];
    }

    public TillyStateMessage(byte[] bytes) : base(bytes)
    {
    }

    public override byte[] Serialize()
    {
        var baseData = base.Serialize();
        // Starts from baseData, so the returned array already includes the base message bytes
        // ahead of Tilly's fields.
        var tillyStateData = baseData
            .Concat(Position.Vector3ToBytes())
            .Concat(BitConverter.GetBytes(Rotation.eulerAngles.y))
            .Concat(FsmActiveStateName.SerializeToBytes())
            .Concat(BitConverter.GetBytes((int)CurrentJob))
            .Concat(JobList.EnumListToBytes())
            .Concat(BitConverter.GetBytes(SWSCurrentPointData))
            .Concat(UsedPartsIndices.IntListToBytes());
        return tillyStateData.ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var currIndex = base.Deserialize(bytes);
        Position = bytes.BytesToVector3(ref currIndex);
        // Only the yaw survives the round trip, rebuilt as a rotation about Vector3.up.
        Rotation = Quaternion.AngleAxis(bytes.BytesToFloat(ref currIndex), Vector3.up);
        FsmActiveStateName = bytes.DeserializeToString(ref currIndex);
        // CurrentJob is read before JobList because Serialize writes it first; swapping either
        // side alone misreads both.
        CurrentJob = (TillyController.TillyInteraction)bytes.BytesToInt(ref currIndex);
        JobList = bytes.BytesToEnumList<TillyController.TillyInteraction>(ref currIndex);
        SWSCurrentPointData = bytes.BytesToInt(ref currIndex);
        UsedPartsIndices = bytes.BytesToIntList(ref currIndex);
        return currIndex;
    }

    public override string ToString()
    {
        return string.Format("Tilly State, Transform : {0}, {1}. FSM : {2}. Jobs: {3} - {4}. SWSPoint: {5}", Position, Rotation, FsmActiveStateName, CurrentJob, JobList.Count, SWSCurrentPointData);
    }
}
