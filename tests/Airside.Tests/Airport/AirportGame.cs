using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Airside.Tests.Airport
{
    /// <summary>
    /// The airport of the first room a new guest plays into (Game.NewGuestIntoRoom): as master client
    /// of a new shard, the airport manager spawns the planes and the NPCs. Prefabs a test wants shaped
    /// (a plane with an animator) and the NPCs' FSMs it builds here, as the project's assets hold them.
    /// </summary>
    internal static class AirportGame
    {
        /// <summary>Runs game time in one-second frames (for the long waits of the flow).</summary>
        public static void Fast(float seconds)
        {
            UnityRuntime.RunFrames(Mathf.CeilToInt(seconds), 1f);
        }

        /// <summary>A plane prefab: visuals, skins, anchor points, a view and an animator whose Landing and TakeOff states last the given seconds.</summary>
        public static Plane PlanePrefab(string name, GameConstants.PlanePhotonId id, int skins, float animationSeconds = 3f)
        {
            GameObject go = Game.Prefab(name);
            go.AddComponent<PhotonView>();
            var controller = new RuntimeAnimatorController();
            controller.AddParameter("Landing", AnimatorControllerParameterType.Trigger);
            controller.AddParameter("TakeOff", AnimatorControllerParameterType.Trigger);
            controller.AddState("Idle", 0f);
            controller.AddState("Landing", animationSeconds, typeof(TORBENIA.MeshVR.FinishedAnimationEvent));
            controller.AddState("TakeOff", animationSeconds, typeof(TORBENIA.MeshVR.FinishedAnimationEvent));
            controller.AddTransition(null, "Landing", "Landing");
            controller.AddTransition(null, "TakeOff", "TakeOff");
            go.AddComponent<Animator>().runtimeAnimatorController = controller;
            GameObject follow = Game.Child(go, "Follow");
            follow.AddComponent<ClampAndFollow>();
            Game.Child(follow, "Pivot").AddComponent<Pivot>();

            Plane plane = go.AddComponent<Plane>();
            plane.PlanePhotonId = id;
            plane.Visuals = Game.Child(go, "Visuals");
            plane.MySkinMaterial = new Material(Shader.Find("Standard"));
            plane.Skins = new List<Texture>();
            for (int i = 0; i < skins; i++)
            {
                plane.Skins.Add(new Texture2D(4, 4) { name = name + "Skin" + i });
            }
            plane.DisembarkingSpawnPoint = Game.Child(go, "Door").transform;
            plane.LssAnchorPoint = Game.Child(go, "LssAnchor").transform;
            plane.StellaAnchorPoint = Game.Child(go, "StellaAnchor").transform;
            plane.SoundClipToPlayOnLanding = string.Empty;
            return plane;
        }

        /// <summary>An FSM built in code on an NPC, entered at its Start: an idle state and one state per job event.</summary>
        public static Fsm BuildFsm(Component npc, string idleState, params (string name, FsmStateAction[] actions)[] jobStates)
        {
            Fsm fsm = npc.GetComponent<PlayMakerFSM>().Fsm;
            fsm.AddState(idleState);
            foreach (var job in jobStates)
            {
                fsm.AddState(job.name, job.actions);
                fsm.AddGlobalTransition(job.name, job.name);
            }
            return fsm;
        }
    }
}
