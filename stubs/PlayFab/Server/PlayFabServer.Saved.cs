// Stand-in for the PlayFab server: what it keeps between runs, as a server keeps its accounts. The
// accounts, the last id handed out, and the title's shared data and votes are read from a JSON file
// under Application.persistentDataPath on first use and written back after every request.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.Server
{
    public static partial class PlayFabServer
    {
        private const string STATE_FILE = "PlayFabServer.json";

        private static bool _stateLoaded;

        private class SavedState
        {
            public long LastId;
            public List<Account> Accounts = new List<Account>();
            public JObject TitleState;
        }

        private static string StatePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, STATE_FILE); }
        }

        internal static void LoadSavedState()
        {
            if (_stateLoaded)
            {
                return;
            }
            _stateLoaded = true;
            if (!File.Exists(StatePath))
            {
                return;
            }
            SavedState state = JsonConvert.DeserializeObject<SavedState>(File.ReadAllText(StatePath));
            _lastId = state.LastId;
            _accounts.Clear();
            _accounts.AddRange(state.Accounts);
            CloudScript.TitleState = state.TitleState;
        }

        internal static void SaveState()
        {
            if (!_stateLoaded)
            {
                return;
            }
            var state = new SavedState { LastId = _lastId, Accounts = _accounts, TitleState = CloudScript.TitleState };
            // Written aside, then moved over the old file, so a reader never sees half a file.
            string written = StatePath + "." + System.Environment.ProcessId;
            File.WriteAllText(written, JsonConvert.SerializeObject(state, Formatting.Indented));
            File.Move(written, StatePath, true);
        }

        // Reset starts from nothing: the saved file goes, and nothing is read back.
        private static void ForgetSavedState()
        {
            _stateLoaded = true;
            if (File.Exists(StatePath))
            {
                File.Delete(StatePath);
            }
        }
    }

    internal static partial class CloudScript
    {
        /// <summary>The title-wide state the cloud scripts keep (shared group data and votes), as JSON.</summary>
        internal static JObject TitleState
        {
            get { return JObject.FromObject(new { SharedGroupData, Contributions }); }
            set
            {
                ResetTitleState();
                if (value == null)
                {
                    return;
                }
                foreach (var pair in value["SharedGroupData"].ToObject<Dictionary<string, string>>())
                {
                    SharedGroupData[pair.Key] = pair.Value;
                }
                foreach (var pair in value["Contributions"].ToObject<Dictionary<string, Dictionary<string, OptionProgress>>>())
                {
                    Contributions[pair.Key] = pair.Value;
                }
            }
        }
    }
}
