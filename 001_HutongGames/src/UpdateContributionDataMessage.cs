using System;
using System.Linq;

/// <summary>
/// Carries the whole voting option array so that every player in the room can replace their local
/// copy in one step.
/// </summary>
public class UpdateContributionDataMessage : CommMessageBase
{
    public AirportExpansionVotingType[] airportExpansionVotingOptions;

    public UpdateContributionDataMessage()
    {
        Type = CommUtil.MessageTypeToEnumDictionary[GetType()];
    }

    public UpdateContributionDataMessage(byte[] bytes) : base(bytes) { }

    public override byte[] Serialize()
    {
        var baseData = base.Serialize();

        var data = AirportExpansionVotingType.SerializeAirportExpansion(airportExpansionVotingOptions);

        baseData = baseData.Concat(data).ToArray();

        return baseData;
    }

    protected override int Deserialize(byte[] bytes)
    {
        var currStartIndex = base.Deserialize(bytes);

        // Len of array and array
        var serializedCountedArrayLen = bytes.Length - currStartIndex;
        var serializedCountedArray = new byte[serializedCountedArrayLen];
        Array.Copy(bytes, currStartIndex, serializedCountedArray, 0, serializedCountedArrayLen);

        // The index passed in is the offset into the whole message, while the buffer starts at
        // zero. The returned value is whatever the deserializer leaves in currStartIndex.
        airportExpansionVotingOptions = (AirportExpansionVotingType[])AirportExpansionVotingType.DeserializeAirportExpansion(serializedCountedArray, ref currStartIndex);


        return currStartIndex;
    }
}
