using System;
using System.IO;
using System.Net;
using System.Threading;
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
        public const string Name = "CaptainZed";

        /// <summary>Seeds the account signed up daysAgo days ago with the status the parent's answer left, boots, and returns its PlayFab id.</summary>
        public static string Guest(double daysAgo, string status, bool knownToParentService = true)
        {
            PlayFabServer.UtcNow = () => DateTime.UtcNow.AddDays(-daysAgo);
            string id = PlayFabServer.SeedAccount(CustomId, Name);
            PlayFabServer.UtcNow = () => DateTime.UtcNow;
            PlayFabServer.SetUserReadOnlyData(id, "AccountStatus", status);
            PlayFabServer.SetUserReadOnlyData(id, "InitialCustomizationItems", "[\"Avatar_Crown_1\"]");
            PlayFabServer.GrantItem(id, "ChatPackBasic");
            PlayerPrefs.SetString("GuestCustomId", CustomId);
            PlayerPrefs.SetString("IsLoggedWithGuestAccount", "True");
            Boot();
            if (knownToParentService)
            {
                // The sign-up told the parent service, as CharacterCreationFlow does through ConfirmUser.
                GenerateInitialRequestResult signUp = null;
                ParentViewManager.Instance.GenerateInitialRequest(GameSettings.PARENTVIEW_MANAGER_ROOT_URL, GameSettings.PARENTVIEW_MANAGER_HASH_KEY,
                    "parent@example.com", id, Name, result => signUp = result);
                if (!Until(() => signUp != null, 10) || !signUp.IsSuccessful)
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
            return Until(until, 30);
        }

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

        /// <summary>Frames until the condition holds, with a little real time each for the loopback services to answer.</summary>
        public static bool Until(Func<bool> condition, float seconds)
        {
            for (float t = 0; t < seconds && !condition(); t += World.FrameTime)
            {
                UnityRuntime.Step(World.FrameTime);
                Thread.Sleep(1);
            }
            return condition();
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
