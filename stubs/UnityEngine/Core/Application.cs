// Stand-in for the Unity engine (UnityEngine.Application): paths, platform facts, quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string dataRoot;

        // AIRSIDE_DATA if set, else a folder under the system temp dir.
        public static string persistentDataPath
        {
            get
            {
                if (dataRoot == null)
                {
                    string env = Environment.GetEnvironmentVariable("AIRSIDE_DATA");
                    dataRoot = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "airside-data") : env;
                    Directory.CreateDirectory(dataRoot);
                }
                return dataRoot;
            }
        }

        // The game's assets folder: "Assets" beside the program, with its Resources folder.
        public static string dataPath
        {
            get
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Assets");
                Directory.CreateDirectory(Path.Combine(path, "Resources"));
                return path;
            }
        }

        // The game ships for Android (Google sign-in) and iOS; this player is the Android one.
        public static RuntimePlatform platform => RuntimePlatform.Android;
        // The bundle version (the title data's ApplicationVersion gate compares against it).
        public static string version { get; set; } = "1.0.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // Not Unity API: set once the game asked to quit (the host stops then).
        public static bool isQuitting { get; private set; }

        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            UnityRuntime.Broadcast("OnApplicationQuit");
        }
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void ResetAll() => isQuitting = false;
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19,
        Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
        Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35,
        Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }
}
