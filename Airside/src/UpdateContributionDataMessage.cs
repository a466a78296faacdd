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

        return baseData.Concat(data).ToArray();
    }

    protected override int Deserialize(byte[] bytes)
    {
        var currStartIndex = base.Deserialize(bytes);

        // Len of array and array
        var serializedCountedArrayLen = bytes.Length - currStartIndex;
        var serializedCountedArray = new byte[serializedCountedArrayLen];
        Array.Copy(bytes, currStartIndex, serializedCountedArray, 0, serializedCountedArrayLen);

        // The index passed in is an offset into the zero-based copy; the bytes it advances by are
        // added to currStartIndex, which is then returned.
        var arrayIndex = 0;
        airportExpansionVotingOptions = (AirportExpansionVotingType[])AirportExpansionVotingType.DeserializeAirportExpansion(serializedCountedArray, ref arrayIndex);
        currStartIndex += arrayIndex;


        return currStartIndex;
    }
}
