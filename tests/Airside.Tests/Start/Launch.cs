using System;
using System.IO;
using System.Threading;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Airside.Tests.Start
{
    /// <summary>
    /// The program from its start, driven by the player's typed lines (host/Program.cs), and its
    /// relaunch on the same device: the servers keep their accounts, the device its PlayerPrefs.
    /// </summary>
    internal static class Launch
    {
        public const string Name = "CaptainZed";
        public const string ParentEmail = "parent@example.com";

        /// <summary>Boots the game (waiting while another run holds the ParentView port).</summary>
        public static void Boot()
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Program.Boot();
                    return;
                }
                catch (System.Net.HttpListenerException) when (attempt < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>Quits and starts the program again: a new process on the same device and servers.</summary>
        public static void Relaunch()
        {
            Program.Shutdown();
            string prefsFile = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            string prefs = File.ReadAllText(prefsFile);
            UnityRuntime.Reset();
            PhotonServer.Reset();
            ChatServer.Reset();
            File.WriteAllText(prefsFile, prefs);
            Boot();
        }

        public static void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.Do(line);
            }
        }

        /// <summary>Runs frames (letting the loopback services answer) until the condition holds.</summary>
        public static void Until(Func<bool> condition, float seconds = 20f)
        {
            for (float t = 0; !condition(); t += World.FrameTime)
            {
                if (t > seconds)
                {
                    throw new TimeoutException("The program did not get there in " + seconds + " s of game time.");
                }
                UnityRuntime.Step(World.FrameTime);
                Thread.Sleep(1);
            }
        }

        public static string Scene
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        /// <summary>A new guest, into the first step of character creation.</summary>
        public static void RegisterGuest()
        {
            Do("click GuestRegisterButton");
            Until(() => Scene == "CharacterCreation" && CharacterCreationFlow.Instance != null);
        }

        /// <summary>Through character creation to the name step (a boy, default skin and hair).</summary>
        public static void ToNameStep()
        {
            Do("click BoyButton", "click nextScreenButton", "click nextScreenButton");
        }

        /// <summary>Name, parent e-mail, the three agreements, welcome, Play: the logged-in screen.</summary>
        public static void CreateCharacter()
        {
            ToNameStep();
            Do("type NameInputField " + Name, "type ParentEmailInputField " + ParentEmail,
               "toggle termsOfUseToggle", "toggle privacyPracticesToggle", "toggle airsideRulesToggle",
               "click nextScreenButton", "click WelcomeScreenStartPlayButton");
            Until(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing);
        }
    }
}
