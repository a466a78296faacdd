// Stand-in for PlayMaker (HutongGames.PlayMaker.FsmDebugUtility): PlayMaker's debug log, written to the Unity log.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public static class FsmDebugUtility
    {
        public static void Log(string text)
        {
            Debug.Log(text);
        }
    }
}
