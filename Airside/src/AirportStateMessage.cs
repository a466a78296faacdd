/*
 * Carries airport flow status as a fixed-size message: the base type header, then a float, an enum
 * stored as an int, two ints and a float. Serialize writes these fields in that order, and
 * Deserialize reads them back in the same order. Any new field must be added at the same position
 * in both methods.
 */
using System;
using System.Linq;

public class AirportStateMessage : CommMessageBase
{
    public float TimeRemaningToNextLaunch;
    public AirportFlowState AirportFlowStateData;
    public int CurrentActivePlaneIndex;
    public int CurrentActivePlaneSkin;
    public float CurrentFlowDuration;

    public AirportStateMessage()
    {
        Type = CommUtil.MessageTypeToEnumDictionary[GetType()];
    }

    public AirportStateMessage(byte[] bytes) : base(bytes)
    {
    }

    public override byte[] Serialize()
    {
        var baseBytes = base.Serialize();
        // Each BitConverter call here yields 4 bytes, so the message is always 24 bytes: a 4-byte
        // header and five 4-byte fields.
        var bytesList = baseBytes.Concat(
            BitConverter.GetBytes(TimeRemaningToNextLaunch)).Concat(
            BitConverter.GetBytes((int)AirportFlowStateData)).Concat(
                BitConverter.GetBytes(CurrentActivePlaneIndex)).Concat(
                    BitConverter.GetBytes(CurrentActivePlaneSkin)).Concat(
                        BitConverter.GetBytes(CurrentFlowDuration));

        return bytesList.ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        // The reads start after the base header, and base_read is passed by ref so each helper
        // continues from where the previous read ended.
        var base_read = base.Deserialize(bytes);
        TimeRemaningToNextLaunch = SerializationHelpers.BytesToFloat(bytes, ref base_read);

        // The enum is sent as its int value, matching the cast in Serialize.
        AirportFlowStateData = (AirportFlowState)SerializationHelpers.BytesToInt(bytes, ref base_read);
        CurrentActivePlaneIndex = SerializationHelpers.BytesToInt(bytes, ref base_read);
        CurrentActivePlaneSkin = SerializationHelpers.BytesToInt(bytes, ref base_read);
        CurrentFlowDuration = SerializationHelpers.BytesToFloat(bytes, ref base_read);
        return base_read;
    }

    public override string ToString()
    {
        return string.Format("Aiport state. AirportFlowState: {0}, Time to next launch: {1}, Plane stats; Index:{2} Skin:{3}, Current Flow Duration:{4}",
                   AirportFlowStateData, TimeRemaningToNextLaunch, CurrentActivePlaneIndex, CurrentActivePlaneSkin, CurrentFlowDuration);
    }
}
