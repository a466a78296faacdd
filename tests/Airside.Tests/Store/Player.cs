using System;
using System.Net;
using System.Threading;
using PlayFab.Server;
using TORBENIA.Airside.CommonCode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Airside.Tests.Store
{
    /// <summary>
    /// The program from its start as a player drives it on the host: a new guest makes a character
    /// and plays into the Workshop, the parent approves, and the parental math gate is answered
    /// from the sum it shows.
    /// </summary>
    static class Player
    {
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
                catch (HttpListenerException) when (attempt < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public static void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.Do(line);
            }
        }

        /// <summary>Runs frames (letting the loopback services answer) until the condition holds.</summary>
        public static void Until(Func<bool> condition, float seconds = 30f)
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

        /// <summary>In a room with the HUD up (its Buy button takes taps).</summary>
        public static bool InRoom
        {
            get
            {
                return ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.ConnectedToChannels
                    && PlayerAPI.Instance != null && !UIManager.Instance.LoadingScreenUIInstance.IsShowing
                    && Tappable(UIManager.Instance.GetComponentInChildren<BuyButtonUI>().Button);
            }
        }

        /// <summary>As the event system sees it: the control and every canvas group above it take input.</summary>
        public static bool Tappable(Selectable control)
        {
            if (!control.gameObject.activeInHierarchy || !control.interactable)
            {
                return false;
            }
            for (Transform t = control.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Boots, and a new guest makes a character and plays into the Workshop.</summary>
        public static void NewGuestIntoWorkshop()
        {
            Boot();
            Do("click GuestRegisterButton");
            Until(() => CharacterCreationFlow.Instance != null && SceneManager.GetActiveScene().name == "CharacterCreation");
            Do("click BoyButton", "click nextScreenButton", "click nextScreenButton",
               "type NameInputField CaptainZed", "click nextScreenButton",
               "type ParentEmailInputField parent@example.com",
               "toggle termsOfUseToggle", "toggle privacyPracticesToggle", "toggle airsideRulesToggle",
               "click nextScreenButton", "click WelcomeScreenStartPlayButton");
            Until(() => UIManager.Instance.LoggedInUIInstance.PlayButton.gameObject.activeInHierarchy);
            Do("click LoggedInUI/PlayButton");
            Until(() => InRoom);
        }

        /// <summary>
        /// The parent approves the account (their service writes it to the player's server data)
        /// while the app is in the background; back in the app, the game reconnects and reads it.
        /// </summary>
        public static void ApprovedByParent()
        {
            PlayFabServer.SetUserReadOnlyData(PlayerDataManager.Instance.PlayFabId, "AccountStatus", ApprovalStatus.Approved.ToString());
            UnityRuntime.Broadcast("OnApplicationPause", true);
            UnityRuntime.Step(World.FrameTime);
            UnityRuntime.Broadcast("OnApplicationPause", false);
            Until(() => !InRoom);
            Until(() => InRoom && PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Approved);
        }

        /// <summary>
        /// The approved player buys the one-time membership in the shop, the store answering paid
        /// (the test's own call), and presses OK; the game reconnects and reads the membership.
        /// </summary>
        public static void BecomeMember()
        {
            ApprovedByParent();
            Billing.BillingStore.SetNextPurchasePaidForTests();
            Do("click BuyButton", "toggle MembershipTab", "click Membership");
            AnswerMathGate();
            Until(() => UIManager.Instance.WarningScreensInstance.IsShowing);
            Do("click WarningScreensUI/firstButton");
            Until(() => InRoom && PlayerDataManager.Instance.IsMember);
        }

        /// <summary>Types an answer to the math gate's sum ("7 + 3 - 2 = ") and submits it.</summary>
        public static void AnswerMathGate(bool right = true)
        {
            string[] parts = UIManager.Instance.MathGateUIInstance.MathText.text.Split(' ');
            int result = int.Parse(parts[0]);
            for (int i = 1; parts[i] != "="; i += 2)
            {
                result += (parts[i] == "+" ? 1 : -1) * int.Parse(parts[i + 1]);
            }
            Do("type MathGateUI/InputText " + (right ? result : result + 1), "click MathGateUI/SubmitButton");
        }
    }
}
