/*
 * Keeps the client's copy of the airport expansion voting state and drives the voting UI from it.
 * When the application reports a room connection, it asks a cloud script for the state of every
 * option. Contributions go through a second cloud script, but only after a local point check. Both
 * success paths parse the returned JSON into _airportExpansionVotingOptions, an array indexed like
 * _votingOptionNames, and after a contribution that array is broadcast on the room's public
 * channel, where peers check it against the option names before adopting it. RefreshUI then shows
 * a completed option if one exists, otherwise up to three active ones, otherwise the closed state.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using TORBENIA.Airside.CommonCode;
using TORBENIA.UnityExtensions;

using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// Manages selecting voting options, updating
/// contributions, and tracking a total contribution count.
/// 
/// Underlying voting uses both client-side Photon comms channels
/// for updating contribution/progress in real-time, and
/// server-side PlayFab cloud scripts for adding total contributon
/// via HTTP requests.
/// </summary>
[RequireComponent(typeof(AirportExpansionVotingUI))]
public class AirportExpansionVotingManager : MonoBehaviour
{
    /// <summary>
    /// States are read from the server's state field with Enum.Parse, which accepts either these
    /// names or their numbers. 0 is not a member, so MatchesVotingOptions rejects a peer option
    /// whose state is 0.
    /// </summary>
    public enum VotingOptionStates { Active = 1, Disabled = 2, Completed = 3 };
    private const string VOTING_OPTION_STATE = "VotingOptionState";
    private const string VOTING_OPTION_TIME_TO_ENABLE = "TimeToEnable";
    private const string VOTING_OPTION_PERCENTAGE_COMPLETE = "PercentageComplete";
    private const int AIRPORT_EXPANSION_VOTING_CONTRIBUTION_VALUE = 1;
    private const int AIRPORT_EXPANSION_VOTING_PURCHASE_VALUE = 10;

    /// <summary>
    /// Passed as the first cloud script argument in both the state request and the contribution
    /// request, so it selects which voting round the server reads and updates.
    /// </summary>
    public const string AIRPORT_EXPANSION_VOTING_ID = "AirportExpansionVoting3";
    /// <summary>
    /// Caps how many active options GetActiveVotingOptions returns; further active options later in
    /// _votingOptionNames are left off the UI.
    /// </summary>
    public const int AIRPORT_EXPANSION_VOTING_IN_PROGRESS_NUMBER_OPTION = 3;       // Number of active voting options on UI.
    public const string AIPORT_EXPANSION_VOTING_IMAGEPATH_FORMAT = "Voting/{0}";

    private AirportExpansionVotingUI _airportExpansionVotingUI;
    private AirportExpansionVotingType[] _airportExpansionVotingOptions;
    /// <summary>
    /// The order here fixes four things: each option's index in _airportExpansionVotingOptions, the
    /// keys looked up in the server JSON, which active options win the limited UI slots, and the
    /// order a peer's array must follow to pass MatchesVotingOptions.
    /// </summary>
    private readonly string[] _votingOptionNames = {
                                                       "EmergencyBuilding01",
                                                       "EntranceLobby",
                                                       "Hangar01",
                                                       "TerminalBuilding02",
                                                       "WaitingArea"
                                                   };


    void Awake()
    {
        // RequireComponent on the class guarantees this component sits on the same GameObject, so
        // the lookup has a target.
        _airportExpansionVotingUI = GetComponent<AirportExpansionVotingUI>();

        // Watch for connection to room
        ApplicationManager.Instance.OnConnectionStateChanged += OnConnectionStateChanged;
        // Entries stay null until the first successful parse, and the lookup properties log an
        // error for each null entry they meet.
        _airportExpansionVotingOptions = new AirportExpansionVotingType[_votingOptionNames.Length];
    }

    void Start()
    {
        CommManager.Instance.OnPublicMessageReceived += OnPublicMessageReceived;
    }

    void OnDestroy()
    {
        // Both handlers are removed so the manager singletons stop calling into this component
        // once it is destroyed.
        ApplicationManager.Instance.OnConnectionStateChanged -= OnConnectionStateChanged;
        CommManager.Instance.OnPublicMessageReceived -= OnPublicMessageReceived;
    }

    /// <summary>
    /// Contribute towards the voting board that the player selects in the voting board UI.
    /// </summary>
    /// <param name="optionBoard">Voting board that player is contributing towards.</param>
    /// <param name="qty">how many contributions the player is making; default = 1</param>
    public void ContributeOnVotingOption(string optionBoard, int qty = 1)
    {
        TORBENIADebug.Log(string.Format("Voting on option board: {0}", optionBoard));

        // Check player's know how many points currently player has, to avoid server-side requests.
        ContributeToAirportExpansion(optionBoard, qty);
    }

    /// <summary>
    /// Purchase some currency to contribute on board votings.
    /// </summary>
    /// <param name="qty">quantity of currency to purchase, default = 10</param>
    public void PurchaseCurrency(int qty = 10)
    {
        TORBENIADebug.LogError("TODO - Purchase of coins/ airport points is not implemented yet.");
    }

    /// <summary>
    /// Tell airport voting manager to refresh voting options.
    /// </summary>
    public void RecheckActiveVotingOptions()
    {
        RefreshActiveVotesUI();
    }

    private void OnConnectionStateChanged(GameConstants.ConnectionState connectionState)
    {
        // Every transition to ConnectedToRoom triggers a fresh state fetch, so reconnecting
        // reloads the options from the server.
        if (connectionState == GameConstants.ConnectionState.ConnectedToRoom)
        {
            GetAirportExpansionContributions();
        }
    }

    private void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        var updateAirportExpansionStateMessage = CommUtil.DeserializeMessage<UpdateContributionDataMessage>(bytes);
        // A null result is ignored, so only messages that yield an UpdateContributionDataMessage
        // replace the local options.
        if (updateAirportExpansionStateMessage != null)
        {
            TORBENIADebug.Log("AirportExpansionVotingManager.OnPublicMessageReceived - received contribution data update");
            UpdateContributionData(updateAirportExpansionStateMessage.airportExpansionVotingOptions);
        }
    }

    //METHODS: Implementation
    private void GetAirportExpansionStateSuccessCallback(RunCloudScriptResult result)
    {
        // Parse airport expansion state data passed back.
        TORBENIADebug.Log(string.Format("Got airport expansion data: {0}", result.ActionLog));

        // When the encoded result contains this marker, the response is only logged and the local
        // options and UI stay as they were.
        if (result.ResultsEncoded.Contains("ErrorCode01"))
        {
            TORBENIADebug.LogWarning(string.Format("GetAirportExpansionStateSuccessCallback() - Error {0} was handled server side.", result.ResultsEncoded));
        }
        else
        {
            // Parsing must run first because RefreshUI reads the array it fills.
            ParseExpansionStateData(result.ResultsEncoded);
            RefreshUI();
        }
    }

    private void ContributeToAirportExpansionSuccessCallback(RunCloudScriptResult result)
    {
        TORBENIADebug.Log(string.Format("User contributed to airport expansion successfuly: {0} - {1}", result.ResultsEncoded, result.ActionLog));

        if (result.ResultsEncoded.Contains("ErrorCode01"))
        {
            TORBENIADebug.LogWarning(string.Format("ContributeToAirportExpansionSuccessCallback() - Error {0} was handled server side.", result.ResultsEncoded));
        }
        else {

            // Unlike the state callback, this path does not redraw directly: RefreshUI runs from
            // GetVirtualCurrency once the currency request answers, so the redraw waits on that
            // request, while the broadcast below goes out at once.
            ParseExpansionStateData(result.ResultsEncoded);

            // Update player local data so player can continue voting (i.e. check if player has some money first)
            PlayerDataManager.Instance.GetVirtualCurrency(GetVirtualCurrency, null);

            // Update other players in similar room, if same contribution target point
            SendMessageToAllSimilarRooms();
        }
    }

    /// <summary>
    /// Failures are only logged, so the options keep their previous values and nothing retries the
    /// request.
    /// </summary>
    private void GetAirportExpansionStateErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogError(string.Format("AirportExpansionVotingManager.GetAirportExpansionStateErrorCallback() - Error getting expansion state data. {0}.", error.ErrorMessage));
    }

    private void ContributeToAirportExpansionErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogError(string.Format("AirportExpansionVotingManager.ContributeToAirportExpansionErrorCallback() - Error contributing to airport expansion. {0}.", error.ErrorMessage));
    }

    /// <summary>
    /// Callback for the currency refresh started after a contribution. Its result is not read; it
    /// only serves as the signal to redraw.
    /// </summary>
    private void GetVirtualCurrency(GetUserCombinedInfoResult result)
    {
        RefreshUI();
    }

    private void RefreshUI()
    {
        // A completed option takes precedence: if any option is Completed, the in-progress list is
        // not shown even while other options are still Active.
        AirportExpansionVotingType completedVotingOption = GetCompletedVotingOption;
        if (completedVotingOption != null)
        {
            _airportExpansionVotingUI.SetStateToCompleted(completedVotingOption);
        }
        else
        {
            RefreshActiveVotesUI();
        }
    }

    private void RefreshActiveVotesUI()
    {
        List<AirportExpansionVotingType> activeVotesToDisplay = GetActiveVotingOptions;

        // For example, if every option is Disabled, the list is empty and the board is shown as
        // closed.
        if (activeVotesToDisplay.Count > 0)
        {
            _airportExpansionVotingUI.SetStateToInProgress(activeVotesToDisplay);
        }
        else
        {
            _airportExpansionVotingUI.SetStateToClosed();
        }
    }

    private void SendMessageToAllSimilarRooms()
    {
        // The message carries the array as just rebuilt by ParseExpansionStateData, and receivers
        // run it through MatchesVotingOptions before adopting it.
        var message = new UpdateContributionDataMessage { airportExpansionVotingOptions = _airportExpansionVotingOptions };
        CommManager.Instance.SendRoomPublicMessage<UpdateContributionDataMessage>(message);
    }

    private void ContributeToAirportExpansion(string votionOptionId, int quantity)
    {
        // The point balance is checked locally first. For example, with 2 points a request for 3
        // is dropped with a warning and no cloud script call is made.
        if (PlayerDataManager.Instance.AirportPoints < quantity)
        {
            TORBENIADebug.LogWarning("AirportExpansionVotingManager.ContributeToAirportExpansion() - Player does not have enough airport points to contribute.");
            return;
        }

        // The arguments are positional (round id, option name, quantity), so this order must match
        // what the AddContributionToAirportExpansion script reads.
        var cloudScriptParams = new List<object>
        {
            AIRPORT_EXPANSION_VOTING_ID,
            votionOptionId,
            quantity
        };

        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.AddContributionToAirportExpansion,
                                                  cloudScriptParams,
                                                  ContributeToAirportExpansionSuccessCallback,
                                                  ContributeToAirportExpansionErrorCallback);
    }

    private void GetAirportExpansionContributions()
    {
        List<object> cloudScriptParams = new List<object>
        {
            AIRPORT_EXPANSION_VOTING_ID
        };

        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.GetAirportExpansionState,
                                                  cloudScriptParams,
                                                  GetAirportExpansionStateSuccessCallback,
                                                  GetAirportExpansionStateErrorCallback);
    }

    /// <summary>
    /// Expects a JSON object keyed by each name in _votingOptionNames, where each value is an
    /// object holding the state, the seconds to enable and the percentage complete; each inner
    /// value is turned back into text and parsed a second time. A missing key or unparsable value
    /// throws and is caught below. In that case the options before the failing index already hold
    /// new objects, while later ones keep their previous values, or stay null on the first load.
    /// </summary>
    private void ParseExpansionStateData(string resultsEncoded)
    {
        try
        {
            // Deserialize dictionary
            Dictionary<string, object> resultsDictionary = PlayFab.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(resultsEncoded);
            for (int i = 0; i < _votingOptionNames.Length; i++)
            {
                string votingOptionName = _votingOptionNames[i];
                Dictionary<string, object> resultDict = PlayFab.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(resultsDictionary[votingOptionName].ToString(), PlayFab.Internal.Util.JsonSettings); // Need to use this setting so the full name is used (including decimal number)   

                // The existing entry is compared with the new state only to log an
                // Active-to-Completed change; the entry is replaced below either way.
                if(_airportExpansionVotingOptions[i] != null)
                {
                    VotingOptionStates oldState = _airportExpansionVotingOptions[i].votingOptionState;
                    VotingOptionStates newState = (VotingOptionStates)Enum.Parse(typeof(VotingOptionStates), resultDict[VOTING_OPTION_STATE].ToString());
                    if (oldState == VotingOptionStates.Active && newState == VotingOptionStates.Completed)
                    {
                        TORBENIADebug.Log("AirportExpansionVotingManager.ParseExpansionStateData() - Success, you were the last one contributing and the contributions are complete.");
                    }
                }

                // Deserialize specific data
                _airportExpansionVotingOptions[i] = new AirportExpansionVotingType
                {
                    VotingOptionName = votingOptionName,
                    votingOptionState = (VotingOptionStates)Enum.Parse(typeof(VotingOptionStates), resultDict[VOTING_OPTION_STATE].ToString()),
                    timeLeftToActivateInSeconds = int.Parse(resultDict[VOTING_OPTION_TIME_TO_ENABLE].ToString()),
                    percentageCompleted = float.Parse(resultDict[VOTING_OPTION_PERCENTAGE_COMPLETE].ToString())
                };
            }
        }
        catch (Exception ex)
        {
            TORBENIADebug.LogError(string.Format("Error in deserialize: {0}.", ex));
        }
    }

    //PROPERTIES
    private List<AirportExpansionVotingType> GetActiveVotingOptions
    {
        // Works in two passes. The first collects Active entries by trimmed name; the second walks
        // _votingOptionNames, so the result follows that order rather than array order. For
        // example, if EntranceLobby, Hangar01, TerminalBuilding02 and WaitingArea are all Active,
        // the first three are returned and WaitingArea is dropped.
        get
        {
            Dictionary<string, AirportExpansionVotingType> activeVotingOptionsDict = new Dictionary<string, AirportExpansionVotingType>();
            foreach (AirportExpansionVotingType votingType in _airportExpansionVotingOptions)
            {
                if (votingType == null)
                {
                    TORBENIADebug.LogError("AirportExpansionVotingManager.GetCurrentVotingOptions - Invalid voting data detected!");
                }
                else
                {
                    if (votingType.votingOptionState == VotingOptionStates.Active)
                    {
                        // Add throws on a repeated name. Here, names come from _votingOptionNames
                        // by index, and peer arrays must match those names index by index, so each
                        // name appears at most once.
                        activeVotingOptionsDict.Add(votingType.VotingOptionName.Trim(), votingType);
                    }
                }
            }

            int counter = 0;
            List<AirportExpansionVotingType> activeVotingOptions = new List<AirportExpansionVotingType>();
            foreach (string actionName in _votingOptionNames)
            {
                if (activeVotingOptionsDict.ContainsKey(actionName))
                {
                    activeVotingOptions.Add(activeVotingOptionsDict[actionName]);
                    counter++;
                    if (counter == AIRPORT_EXPANSION_VOTING_IN_PROGRESS_NUMBER_OPTION)
                    {
                        break;
                    }
                }
            }

            return activeVotingOptions;
        }
    }

    private AirportExpansionVotingType GetCompletedVotingOption
    {
        get
        {
            // Returns the first Completed entry in array order, so if several are Completed, only
            // the earliest in _votingOptionNames is shown.
            foreach (AirportExpansionVotingType votingType in _airportExpansionVotingOptions)
            {
                if (votingType == null)
                {
                    TORBENIADebug.LogError("AirportExpansionVotingManager.GetActiveVotes: Invalid voting data detected!");
                }
                else if (votingType.votingOptionState == VotingOptionStates.Completed)
                {
                    return votingType;
                }
            }
            return null;
        }
    }

    // Used for updating client side from other players in the same voting session
    private void UpdateContributionData(AirportExpansionVotingType[] airportExpansionVotingOptions)
    {
        if (!MatchesVotingOptions(airportExpansionVotingOptions))
        {
            TORBENIADebug.LogWarning("AirportExpansionVotingManager.UpdateContributionData - Ignoring contribution data that does not match the voting options.");
            return;
        }

        // The received array replaces the local one wholesale, including any null entries
        // MatchesVotingOptions let through; nothing is merged with local data.
        _airportExpansionVotingOptions = airportExpansionVotingOptions;
        RefreshUI();
    }

    /// <summary>
    /// Accepts only an array the same length as _votingOptionNames in which every non-null entry
    /// has a trimmed name equal to the name at the same index and a defined VotingOptionStates
    /// value. Null entries pass unchecked. For example, EntranceLobby at index 0 fails, since index
    /// 0 expects EmergencyBuilding01.
    /// </summary>
    private bool MatchesVotingOptions(AirportExpansionVotingType[] votingOptions)
    {
        if (votingOptions == null || votingOptions.Length != _votingOptionNames.Length)
        {
            return false;
        }

        for (int i = 0; i < votingOptions.Length; i++)
        {
            AirportExpansionVotingType option = votingOptions[i];
            if (option == null)
            {
                continue;
            }

            if (option.VotingOptionName == null || option.VotingOptionName.Trim() != _votingOptionNames[i])
            {
                return false;
            }

            if (!Enum.IsDefined(typeof(VotingOptionStates), option.votingOptionState))
            {
                return false;
            }
        }

        return true;
    }
}
