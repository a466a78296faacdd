/*
 * Holds one expansion voting option's state (name, completion, seconds until activation, vote
 * state) and converts arrays of these to and from a flat byte layout. Serialization writes a
 * four-byte count, then each option's fields in a fixed order. Deserialization reads them back in
 * that same order, so the two methods must change together.
 */
using System.Linq;
using System;

public class AirportExpansionVotingType
{
    public string VotingOptionName { get; set; }
    public float percentageCompleted = 0;
    public int timeLeftToActivateInSeconds = 0;
    public AirportExpansionVotingManager.VotingOptionStates votingOptionState = AirportExpansionVotingManager.VotingOptionStates.Disabled;

    public override string ToString()
    {
        return string.Format("Voting option name: {0} - Percentage Completed: {1} - Seconds left to activate: {2} - Vote state: {3}",
                                                this.VotingOptionName, this.percentageCompleted, this.timeLeftToActivateInSeconds, this.votingOptionState);
    }

    public static byte[] SerializeAirportExpansion(AirportExpansionVotingType[] airportExpansionVoting)
    {
        //ArrayLength
        //	timeLeftToActivateInSeconds - int			4
        //  votingOptionName            - string		variable
        //  votingoptionState           - int			4
        //  percentageCompleted         - float		    4

        byte[] bytes = BitConverter.GetBytes(airportExpansionVoting.Length);

        // Each option is appended as a four-byte time, the name in SerializationHelpers' format, a
        // four-byte state and a four-byte float; an empty array yields just the four count bytes.
        // BitConverter uses the machine's byte order, so both ends must share it.
        foreach (var option in airportExpansionVoting)
        {
            byte[] timeToActivateBytes = BitConverter.GetBytes(option.timeLeftToActivateInSeconds);
            byte[] votingOptionNameBytes = SerializationHelpers.SerializeToBytes(option.VotingOptionName);
            byte[] stateBytes = BitConverter.GetBytes((int)(option.votingOptionState));
            byte[] percentageCompletedBytes = BitConverter.GetBytes(option.percentageCompleted);

            bytes = bytes.Concat(timeToActivateBytes)
                         .Concat(votingOptionNameBytes)
                         .Concat(stateBytes)
                         .Concat(percentageCompletedBytes)
                         .ToArray();
        }

        return bytes;
    }

    public static object DeserializeAirportExpansion(byte[] bytes, ref int bytesIndex)
    {
        // The count is read from offset 0, and bytesIndex is then set to 4, so the value passed in
        // through bytesIndex is not used as a starting point.
        int arrayLength = BitConverter.ToInt32(bytes, 0);
        // Twelve bytes is the least a record can take: the two ints and the float, without the
        // name. With 28 bytes, (28 - 4) / 12 = 2, so a count of 3, or any negative count, throws.
        int minimumOptionSize = sizeof(int) + sizeof(int) + sizeof(float);
        if (arrayLength < 0 || arrayLength > (bytes.Length - sizeof(int)) / minimumOptionSize)
        {
            throw new ArgumentOutOfRangeException("bytes", "AirportExpansionVotingType.DeserializeAirportExpansion: Option count does not fit the received data.");
        }
        AirportExpansionVotingType[] airportExpansionVoting = new AirportExpansionVotingType[arrayLength];
        bytesIndex = 4;

        for (int index = 0 ; index < arrayLength ; index++)
        {
            airportExpansionVoting[index] = new AirportExpansionVotingType();
            airportExpansionVoting[index].timeLeftToActivateInSeconds = BitConverter.ToInt32(bytes, bytesIndex);
            bytesIndex += sizeof(int);

            // The helper advances bytesIndex past the name itself, which is why no increment
            // follows here.
            airportExpansionVoting[index].VotingOptionName = SerializationHelpers.DeserializeToString(bytes, ref bytesIndex);

            airportExpansionVoting[index].votingOptionState = (AirportExpansionVotingManager.VotingOptionStates)BitConverter.ToInt32(bytes, bytesIndex);
            bytesIndex += sizeof(int);

            airportExpansionVoting[index].percentageCompleted = BitConverter.ToSingle(bytes, bytesIndex);
            bytesIndex += sizeof(float);
        }

        return airportExpansionVoting;
    }

}
