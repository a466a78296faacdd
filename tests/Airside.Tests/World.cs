using Billing;
using ExitGames.Client.Photon.Chat;
using PlayFab.Server;
using UnityEngine;

namespace Airside.Tests
{
    /// <summary>
    /// Puts the engine and every server stand-in back to a fresh start, and runs frames.
    /// </summary>
    public static class World
    {
        public const float FrameTime = 1f / 30f;

        public static void Reset()
        {
            UnityRuntime.Reset();
            PhotonServer.Reset();
            ChatServer.Reset();
            PlayFabServer.Reset();
            ParentViewService.Reset();
            BillingStore.Reset();
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void Wait(float seconds)
        {
            UnityRuntime.RunFrames(Mathf.Max(1, Mathf.CeilToInt(seconds / FrameTime)), FrameTime);
        }

        /// <summary>
        /// Runs frames until the condition holds or the game time runs out; returns the condition.
        /// Servers on loopback (ParentView) answer in real time, so each frame lets a little real time pass.
        /// </summary>
        public static bool WaitUntil(System.Func<bool> condition, float seconds = 10f)
        {
            for (float t = 0; t < seconds && !condition(); t += FrameTime)
            {
                UnityRuntime.Step(FrameTime);
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }
    }
}
