/*
 * Maps the type tags that chat messages and statuses carry to their classes and back. It also
 * deserializes a byte payload into a requested class only when the payload's tag matches that
 * class. The forward dictionaries are written out by hand, and the static constructor builds the
 * reverse ones from them, so each class may appear only once. Both deserializers read the tag
 * through the base class, look up the tag expected for T, and construct T from the same bytes only
 * on a match.
 */
using System;
using System.Collections.Generic;

public static class CommUtil
{
    /// <summary>
    /// Members take implicit values in declaration order, so inserting or reordering members
    /// changes the number of every later member. A class must have an entry in
    /// MessageEnumToTypeDictionary to be deserialized.
    /// </summary>
    public enum CommMessageType
    {
        // Miscellaneous
        FriendInviteStatus,
        UpdateContributionData,
        MultiClickInteractionPercentage,
        LandingFlowOpenGates,
        MetaInteraction,
        FuelInteractionComplete,
        RequestRoomPopulation,
        ReturnRoomPopulation,
        RequestLandingFlowStateMessage,
        
        HerculesStateMessage,
        StellaStateMessage,
        AndyStateMessage,
        TillyStateMessage,
        PlaneStateMessage,
        RequestDecisionMessage,
        RequestDecisionReply,
        RequestBoolDecisionReply,
        AirportStateMessage,
        BaggageGameMessage,
        LssStateMessage,
        FrankStateMessage,
        GallonStateMessage,
        NPCInteractionMessage,
        UpdateInternalStateMessage,
        ResetLandingFlowMessage
    }
    
    /// <summary>
    /// The tag OnStatusUpdate switches on to choose between OnlineStatus and FriendStatus.
    /// </summary>
    public enum CommStatusType
    {
        Online,
        Friend
    }

    /// <summary>
    /// Each class listed must be distinct, because the static constructor inverts this table with
    /// Add.
    /// </summary>
    public static readonly Dictionary<CommMessageType, Type> MessageEnumToTypeDictionary = new Dictionary<CommMessageType, Type>
    {
        { CommMessageType.FriendInviteStatus, typeof(FriendInviteStatusMessage) },
        { CommMessageType.UpdateContributionData, typeof(UpdateContributionDataMessage) },
        { CommMessageType.MultiClickInteractionPercentage, typeof(MultiClickInteractionPercentageMessage) },
        { CommMessageType.LandingFlowOpenGates, typeof(LandingFlowOpenGatesMessage) },
        { CommMessageType.MetaInteraction, typeof(MetaInteractionMessage) },
        { CommMessageType.FuelInteractionComplete, typeof(FuellingCompleteMessage) },
        { CommMessageType.RequestRoomPopulation, typeof(RequestPopulationMessage) },
        { CommMessageType.ReturnRoomPopulation, typeof(RoomPopulationMessage) },
        { CommMessageType.RequestLandingFlowStateMessage, typeof(RequestLandingFlowStateMessage) },
        { CommMessageType.HerculesStateMessage, typeof(HerculesStateMessage) },
        { CommMessageType.StellaStateMessage, typeof(StellaStateMessage) },
        { CommMessageType.AndyStateMessage, typeof(AndyStateMessage) },
        { CommMessageType.TillyStateMessage, typeof(TillyStateMessage) },
        { CommMessageType.PlaneStateMessage, typeof(PlaneStateMessage) },
        { CommMessageType.RequestDecisionMessage, typeof(RequestDecisionMessage) },
        { CommMessageType.RequestDecisionReply, typeof(RequestDecisionReply) },
        { CommMessageType.RequestBoolDecisionReply, typeof(RequestBoolDecisionReply) },
        { CommMessageType.AirportStateMessage, typeof(AirportStateMessage) },
        { CommMessageType.BaggageGameMessage, typeof(BaggageGameMessage) },
        { CommMessageType.LssStateMessage, typeof(LssStateMessage) },
        { CommMessageType.FrankStateMessage, typeof(FrankStateMessage) },
        { CommMessageType.GallonStateMessage, typeof(GallonStateMessage) },
        { CommMessageType.NPCInteractionMessage, typeof(NPCInteractionMessage) },
        { CommMessageType.UpdateInternalStateMessage, typeof(UpdateInternalStateMessage) },
        { CommMessageType.ResetLandingFlowMessage, typeof(ResetLandingFlowMessage) }
    };
    
    public static readonly Dictionary<CommStatusType, Type> StatusEnumToTypeDictionary = new Dictionary<CommStatusType, Type>
    {
        { CommStatusType.Online, typeof(OnlineStatus) },
        { CommStatusType.Friend, typeof(FriendStatus) }
    };

    /// <summary>
    /// Filled only by the static constructor, from the forward tables.
    /// </summary>
    public static readonly Dictionary<Type, CommMessageType> MessageTypeToEnumDictionary;
    public static readonly Dictionary<Type, CommStatusType> StatusTypeToEnumDictionary;

    
    /// <summary>
    /// Dictionary.Add throws on a repeated class, and an exception here makes every later use of
    /// CommUtil throw TypeInitializationException.
    /// </summary>
    static CommUtil()
    {
        MessageTypeToEnumDictionary = new Dictionary<Type, CommMessageType>();
        foreach (var kvp in MessageEnumToTypeDictionary)
        {
            MessageTypeToEnumDictionary.Add(kvp.Value, kvp.Key);
        }

        StatusTypeToEnumDictionary = new Dictionary<Type, CommStatusType>();
        foreach (var kvp in StatusEnumToTypeDictionary)
        {
            StatusTypeToEnumDictionary.Add(kvp.Value, kvp.Key);
        }
    }

    /// <summary>
    /// Returns null when the payload's tag differs from the one mapped to T, for example when
    /// asking for PlaneStateMessage with a payload tagged TillyStateMessage. A T missing from the
    /// table throws KeyNotFoundException. T also needs a public constructor taking the byte array,
    /// since Activator.CreateInstance passes it; the new() constraint does not guarantee one.
    /// </summary>
    public static T DeserializeMessage<T>(byte[] bytes) 
        where T : CommMessageBase, new()
    {
        var messageBase = new CommMessageBase(bytes);
        var convertType = typeof(T);

        var expectedEnumType = MessageTypeToEnumDictionary[convertType];
        return messageBase.Type == expectedEnumType ? (T)Activator.CreateInstance(convertType, bytes) : null;
    }
    
    /// <summary>
    /// Same steps for status payloads, using CommStatusBase and StatusTypeToEnumDictionary.
    /// </summary>
    public static T DeserializedStatus<T>(byte[] bytes) 
        where T : CommStatusBase, new()
    {
        var messageBase = new CommStatusBase(bytes);
        var convertType = typeof(T);

        var expectedEnumType = StatusTypeToEnumDictionary[convertType];
        return messageBase.Type == expectedEnumType ? (T) Activator.CreateInstance(convertType, bytes) : null;
    }
}
