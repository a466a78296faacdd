using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Airside.Tests.Social
{
    /// <summary>
    /// The start a player takes into the world: the host boots the game, and a new guest goes
    /// through character creation and Play into the first room (the typed lines of the walkthrough).
    /// </summary>
    public static class Guest
    {
        static readonly string[] CreateCharacter =
        {
            "click BoyButton", "click nextScreenButton", "click nextScreenButton",
            "type NameInputField {0}",
            "click nextScreenButton",
            "type ParentEmailInputField parent@example.com",
            "toggle termsOfUseToggle", "toggle privacyPracticesToggle", "toggle airsideRulesToggle",
            "click nextScreenButton",
            "click WelcomeScreenStartPlayButton",
        };

        /// <summary>Boots and plays a new guest of that name into the first room, chat and friends ready.</summary>
        public static void PlayIntoFirstRoom(string name)
        {
            Program.Boot();
            Program.Do("click GuestRegisterButton");
            Expect(() => SceneManager.GetActiveScene().name == "CharacterCreation", "character creation");
            foreach (string line in CreateCharacter)
            {
                Program.Do(string.Format(line, name));
            }
            Expect(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing, "the logged-in screen");
            Program.Do("click LoggedInUI/PlayButton");
            Expect(() => PhotonNetwork.inRoom && FriendsManager.Instance.IsReady, "a room with chat and friends ready");
        }

        private static void Expect(Func<bool> condition, string what)
        {
            if (!WaitUntil(condition, 30f))
            {
                throw new TimeoutException("the guest did not reach " + what);
            }
        }

        /// <summary>Runs frames until the condition holds, letting loopback servers answer in real time.</summary>
        public static bool WaitUntil(Func<bool> condition, float seconds)
        {
            for (float t = 0; t < seconds && !condition(); t += World.FrameTime)
            {
                UnityRuntime.Step(World.FrameTime);
                Thread.Sleep(1);
            }
            return condition();
        }
    }
}
