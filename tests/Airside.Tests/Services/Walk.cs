using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Airside.Tests.Services
{
    /// <summary>
    /// The player's taps, typed into the host, that bring a new guest from the login screen to the
    /// logged-in screen and on into the first room. Servers on loopback answer in real time, so
    /// each step waits in short host waits until the game shows the next screen.
    /// </summary>
    internal static class Walk
    {
        public static void Lines(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.Do(line);
            }
        }

        public static bool Until(Func<bool> condition, float seconds = 15f)
        {
            for (float t = 0; t < seconds && !condition(); t += 0.1f)
            {
                Program.Do("wait 0.1");
            }
            return condition();
        }

        public static void NewGuestToLoggedIn()
        {
            Lines("click GuestRegisterButton");
            Require(Until(() => SceneManager.GetActiveScene().name == "CharacterCreation"), "character creation");
            Lines("click BoyButton", "click nextScreenButton", "click nextScreenButton",
                "type NameInputField CaptainZed", "click nextScreenButton",
                "type ParentEmailInputField parent@example.com",
                "toggle termsOfUseToggle", "toggle privacyPracticesToggle", "toggle airsideRulesToggle",
                "click nextScreenButton", "click WelcomeScreenStartPlayButton");
            Require(Until(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing), "the logged-in screen");
        }

        public static void LoggedInToFirstRoom()
        {
            Lines("click LoggedInUI/PlayButton");
            Require(Until(() => ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.ConnectedToChannels), "the first room");
        }

        static void Require(bool reached, string what)
        {
            if (!reached)
            {
                throw new InvalidOperationException("The walk did not reach " + what + ".");
            }
        }
    }
}
