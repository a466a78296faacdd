// Stand-in for the title's legacy cloud script on the PlayFab server (in memory): the airport expansion
// vote (players give airport points to a building option until it reaches its target; it is then built
// over BuildHours) and the world state that shows those buildings. Settings come from the title's
// internal data keys "AirportExpansion" and "WorldState".
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace PlayFab.Server
{
    internal static partial class CloudScript
    {
        private const int OPTION_ACTIVE = 1;
        private const int OPTION_DISABLED = 2;
        private const int OPTION_COMPLETED = 3;
        private const string HANDLED_ERROR_KEY = "ErrorCode01";

        private class OptionProgress
        {
            public int Contributed;
            public DateTime? CompletedAt;
        }

        /// <summary>Contributions per voting id and option.</summary>
        private static readonly Dictionary<string, Dictionary<string, OptionProgress>> Contributions = new Dictionary<string, Dictionary<string, OptionProgress>>();

        private static OptionProgress Progress(string votingId, string option)
        {
            Dictionary<string, OptionProgress> voting;
            if (!Contributions.TryGetValue(votingId, out voting))
            {
                Contributions[votingId] = voting = new Dictionary<string, OptionProgress>();
            }
            OptionProgress progress;
            if (!voting.TryGetValue(option, out progress))
            {
                voting[option] = progress = new OptionProgress();
            }
            return progress;
        }

        /// <summary>When the option's building is (or will be) finished; null while the vote is open.</summary>
        private static DateTime? BuiltAt(JToken voting, string votingId, string option)
        {
            DateTime? completedAt = Progress(votingId, option).CompletedAt;
            return completedAt.HasValue ? completedAt.Value.AddHours((double)voting["BuildHours"]) : (DateTime?)null;
        }

        private static int SecondsUntil(Call c, DateTime? time)
        {
            return time.HasValue ? (int)Math.Max(0, Math.Ceiling((time.Value - c.Now).TotalSeconds)) : 0;
        }

        private static JObject OptionState(Call c, JToken voting, string votingId, string option)
        {
            JToken settings = voting["Options"][option];
            OptionProgress progress = Progress(votingId, option);
            string opensAfter = (string)settings["OpensAfter"];
            DateTime? previousBuiltAt = opensAfter == null ? null : BuiltAt(voting, votingId, opensAfter);

            int state;
            int timeToEnable = 0;
            // The share of the target reached, 0 to 1 (the board's progress bar fills by it).
            double percentage = 1.0;
            if (progress.CompletedAt.HasValue)
            {
                state = OPTION_COMPLETED;
                timeToEnable = SecondsUntil(c, BuiltAt(voting, votingId, option));
            }
            else if (opensAfter != null && (!previousBuiltAt.HasValue || previousBuiltAt.Value > c.Now))
            {
                state = OPTION_DISABLED;
                timeToEnable = SecondsUntil(c, previousBuiltAt);
                percentage = 0;
            }
            else
            {
                state = OPTION_ACTIVE;
                percentage = (double)progress.Contributed / (int)settings["Target"];
            }
            return new JObject
            {
                { "VotingOptionState", state },
                { "TimeToEnable", timeToEnable },
                { "PercentageComplete", percentage }
            };
        }

        private static JToken Voting(Call c, string votingId)
        {
            return votingId == null ? null : c.Title.Internal("AirportExpansion")[votingId];
        }

        private static JObject VotingState(Call c, JToken voting, string votingId)
        {
            var state = new JObject();
            foreach (JProperty option in ((JObject)voting["Options"]).Properties())
            {
                state[option.Name] = OptionState(c, voting, votingId, option.Name);
            }
            return state;
        }

        private static JObject HandledError(Call c, string message)
        {
            c.Write(message);
            return new JObject { { HANDLED_ERROR_KEY, message } };
        }

        // [votingId] → { option: { VotingOptionState, TimeToEnable, PercentageComplete } }
        private static object GetAirportExpansionState(Call c)
        {
            string votingId = (string)c.Arg(0);
            JToken voting = Voting(c, votingId);
            return voting == null ? HandledError(c, "No voting " + votingId) : VotingState(c, voting, votingId);
        }

        // [votingId, option, airport points] → the voting state after the contribution
        private static object AddContributionToAirportExpansion(Call c)
        {
            string votingId = (string)c.Arg(0);
            string option = (string)c.Arg(1);
            int points = (int)c.Arg(2);
            JToken voting = Voting(c, votingId);
            if (voting == null || voting["Options"][option] == null)
            {
                return HandledError(c, "No voting option " + votingId + "/" + option);
            }
            if ((int)OptionState(c, voting, votingId, option)["VotingOptionState"] != OPTION_ACTIVE)
            {
                return HandledError(c, "Voting option " + option + " is not open");
            }
            if (points <= 0 || Currency(c.Caller, AIRPORT_POINTS) < points)
            {
                return HandledError(c, "Cannot contribute " + points + " airport points");
            }

            PlayFabServer.AddCurrency(c.Caller, AIRPORT_POINTS, -points);
            OptionProgress progress = Progress(votingId, option);
            progress.Contributed += points;
            if (progress.Contributed >= (int)voting["Options"][option]["Target"])
            {
                progress.CompletedAt = c.Now;
                c.Write("{0} reached its target", option);
            }
            return VotingState(c, voting, votingId);
        }

        // null → { Buildings: { id: { BuildingState, [TimeToEnable] } }, Planes, Vehicles }
        private static object GetWorldState(Call c)
        {
            JObject world = (JObject)c.Title.Internal("WorldState").DeepClone();
            JObject buildings = (JObject)world["Buildings"];
            foreach (JProperty votingProperty in ((JObject)c.Title.Internal("AirportExpansion")).Properties())
            {
                foreach (JProperty option in ((JObject)votingProperty.Value["Options"]).Properties())
                {
                    DateTime? builtAt = BuiltAt(votingProperty.Value, votingProperty.Name, option.Name);
                    var building = new JObject();
                    building["BuildingState"] = !builtAt.HasValue ? "Disabled" : builtAt.Value > c.Now ? "InProgress" : "Enabled";
                    if (builtAt.HasValue)
                    {
                        // Universal sortable form with a Z, which the client's DateTime.Parse reads as UTC.
                        building["TimeToEnable"] = builtAt.Value.ToString("u");
                    }
                    buildings[option.Name] = building;
                }
            }
            return world;
        }
    }
}
