using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Airside.Tests.Airport
{
    /// <summary>
    /// The program from its start (the host's boot) into its first room: a new guest registers,
    /// makes a character and presses Play, and so becomes master client of a new shard, where the
    /// airport manager spawns the planes and the NPCs. Prefabs a test wants shaped (a plane with an
    /// animator, a scene object) it builds here, as a scene would hold them.
    /// </summary>
    internal sealed class AirportGame : IDisposable
    {
        static readonly string[] NewGuestPressesPlay =
        {
            "click GuestRegisterButton", "wait 8", "click BoyButton", "click nextScreenButton", "click nextScreenButton",
            "type NameInputField CaptainZed", "type ParentEmailInputField parent@example.com",
            "toggle termsOfUseToggle", "toggle privacyPracticesToggle", "toggle airsideRulesToggle",
            "click nextScreenButton", "click WelcomeScreenStartPlayButton", "wait 8", "click LoggedInUI/PlayButton"
        };

        readonly GameObject _prefabs;

        public AirportGame()
        {
            World.Reset();
            Program.Boot();
            // Prefabs live outside the scenes, switched off, as assets do.
            _prefabs = new GameObject("TestPrefabs");
            _prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_prefabs);
        }

        public AirportManager Airport => AirportManager.Instance;

        /// <summary>Logs a new guest in and presses Play; returns once the room's chat channels are up.</summary>
        public void JoinFirstRoom()
        {
            foreach (string line in NewGuestPressesPlay)
            {
                Program.Do(line);
            }
            Assert(World.WaitUntil(() => ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.ConnectedToChannels, 30f),
                "the first room's channels never came up");
        }

        /// <summary>Runs game time in one-second frames (for the long waits of the flow).</summary>
        public static void Fast(float seconds)
        {
            UnityRuntime.RunFrames(Mathf.CeilToInt(seconds), 1f);
        }

        /// <summary>The room's scene as the host builds it, with the given objects of its own on top.</summary>
        public void AddToRoom(SceneConstants.Scene scene, Action build)
        {
            UnityRuntime.RegisterScene(SceneConstants.GetSceneName(scene), () =>
            {
                Program.BuildRoomScene(scene);
                build();
            });
        }

        /// <summary>Travels to another room of the shard, as the map does; returns once its channels are up.</summary>
        public void TravelTo(SceneConstants.Scene scene)
        {
            ShardManager.Instance.SwitchRoom(scene);
            Assert(World.WaitUntil(() => ShardManager.Instance.DestinationScene == scene && PhotonNetwork.inRoom &&
                                         ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.ConnectedToChannels, 30f),
                "never arrived in " + scene);
        }

        /// <summary>Runs once the airport has spawned its NPCs and planes, before their Start (to build their FSMs).</summary>
        public void OnSpawned(Action build)
        {
            Action<GameConstants.ConnectionState> handler = null;
            handler = state =>
            {
                if (state == GameConstants.ConnectionState.ConnectedToChannels)
                {
                    ApplicationManager.Instance.OnConnectionStateChanged -= handler;
                    build();
                }
            };
            ApplicationManager.Instance.OnConnectionStateChanged += handler;
        }

        /// <summary>A plane prefab: visuals, skins, anchor points, a view and an animator whose Landing and TakeOff states last the given seconds.</summary>
        public Plane PlanePrefab(string name, GameConstants.PlanePhotonId id, int skins, float animationSeconds = 3f)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(_prefabs.transform, false);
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
            GameObject follow = Child(go, "Follow");
            follow.AddComponent<ClampAndFollow>();
            Child(follow, "Pivot").AddComponent<Pivot>();

            Plane plane = go.AddComponent<Plane>();
            plane.PlanePhotonId = id;
            plane.Visuals = Child(go, "Visuals");
            plane.MySkinMaterial = new Material(Shader.Find("Standard"));
            plane.Skins = new List<Texture>();
            for (int i = 0; i < skins; i++)
            {
                plane.Skins.Add(new Texture2D(4, 4) { name = name + "Skin" + i });
            }
            plane.DisembarkingSpawnPoint = Child(go, "Door").transform;
            plane.LssAnchorPoint = Child(go, "LssAnchor").transform;
            plane.StellaAnchorPoint = Child(go, "StellaAnchor").transform;
            plane.SoundClipToPlayOnLanding = string.Empty;
            return plane;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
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

        static void Assert(bool condition, string what)
        {
            if (!condition)
            {
                throw new InvalidOperationException(what);
            }
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }
    }
}
