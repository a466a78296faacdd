using System;
using System.IO;
using PlayFab.Server;
using TORBENIA.Airside.UnityCommonCode.Managers;
using TORBENIA.Airside.UnityCommonCode.Model;
using UnityEngine;

namespace Airside.Tests.Account
{
    /// <summary>
    /// A guest coming back to this device: the account its sign-up left on the servers some days
    /// ago, the device's saved guest id, then the boot and the Continue tap.
    /// </summary>
    static class Returning
    {
        public const string CustomId = "returning-guest";

        /// <summary>Seeds the account signed up daysAgo days ago with the status the parent's answer left, boots, and returns its PlayFab id.</summary>
        public static string Guest(double daysAgo, string status, bool knownToParentService = true)
        {
            PlayFabServer.UtcNow = () => DateTime.UtcNow.AddDays(-daysAgo);
            string id = PlayFabServer.SeedAccount(CustomId, Game.Name);
            PlayFabServer.UtcNow = () => DateTime.UtcNow;
            PlayFabServer.SetUserReadOnlyData(id, "AccountStatus", status);
            PlayFabServer.SetUserReadOnlyData(id, "InitialCustomizationItems", "[\"Avatar_Crown_1\"]");
            PlayFabServer.GrantItem(id, "ChatPackBasic");
            PlayerPrefs.SetString("GuestCustomId", CustomId);
            PlayerPrefs.SetString("IsLoggedWithGuestAccount", "True");
            Game.Boot();
            if (knownToParentService)
            {
                // The sign-up told the parent service, as CharacterCreationFlow does through ConfirmUser.
                GenerateInitialRequestResult signUp = null;
                ParentViewManager.Instance.GenerateInitialRequest(GameSettings.PARENTVIEW_MANAGER_ROOT_URL, GameSettings.PARENTVIEW_MANAGER_HASH_KEY,
                    Game.ParentEmail, id, Game.Name, result => signUp = result);
                if (!World.WaitUntil(() => signUp != null) || !signUp.IsSuccessful)
                {
                    throw new InvalidOperationException("the parent service did not take the sign-up");
                }
            }
            return id;
        }

        /// <summary>The login screen's Continue tap, then frames until the condition holds.</summary>
        public static bool Continue(Func<bool> until)
        {
            Program.Do("click GuestLoginButton");
            return World.WaitUntil(until, 30);
        }

        /// <summary>What the game logs while the action runs.</summary>
        public static string Log(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}
