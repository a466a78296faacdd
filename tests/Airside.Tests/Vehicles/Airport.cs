using System;
using HutongGames.PlayMaker;
using SWS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Airside.Tests.Vehicles
{
    /// <summary>
    /// The airport as a new guest finds it: the host boots the game, the guest walks from the login into
    /// the Workshop (the first player: master client of a new shard), and AirportManager spawns the
    /// vehicles from its prefabs. A test hands AirportManager the prefab of the vehicle under test, as
    /// the project's scene holds it, and builds that vehicle's FSM (its asset is not in the sources).
    /// </summary>
    static class Airport
    {
        static GameObject _prefabs;

        public static void Boot()
        {
            Program.Boot();
            _prefabs = new GameObject("TestPrefabs");
            _prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_prefabs);
        }

        /// <summary>Walks the guest in; builds the spawned vehicle's FSM before its Start; then goes to the room.</summary>
        public static T Enter<T>(SceneConstants.Scene room, Func<T> spawned, Action<T, Fsm> buildFsm) where T : MonoBehaviour
        {
            Program.Do("click GuestRegisterButton");
            Until(() => SceneManager.GetActiveScene().name == SceneConstants.GetSceneName(SceneConstants.Scene.CharacterCreation), 20f, true);
            foreach (string line in new[] { "click BoyButton", "click nextScreenButton", "click nextScreenButton", "type NameInputField CaptainZed",
                "click nextScreenButton", "type ParentEmailInputField parent@example.com", "toggle termsOfUseToggle",
                "toggle privacyPracticesToggle", "toggle airsideRulesToggle", "click nextScreenButton", "click WelcomeScreenStartPlayButton" })
            {
                Program.Do(line);
            }
            Until(() => GameObject.Find("PlayButton") != null, 20f, true);
            Program.Do("click LoggedInUI/PlayButton");
            if (!Until(() => spawned() != null))
            {
                throw new InvalidOperationException("The vehicles were not spawned.");
            }
            T vehicle = spawned();
            Fsm fsm = vehicle.GetComponent<PlayMakerFSM>().Fsm;
            buildFsm(vehicle, fsm);
            Until(() => CommManager.Instance.IsConnected && fsm.ActiveStateName.Length > 0);
            if (room != SceneConstants.Scene.Workshop)
            {
                GoTo(room);
            }
            // The first plane of a new shard lands ten seconds after the player arrived, and every vehicle
            // resets for it: the test starts after that landing (if the planes land at all).
            Until(() => AirportManager.Instance.AirportFlowStateInstance != AirportFlowState.None, 11f);
            return vehicle;
        }

        /// <summary>The player travels to another room of the shard (as the map does) and waits until it is up.</summary>
        public static void GoTo(SceneConstants.Scene room)
        {
            ShardManager.Instance.SwitchRoom(room);
            if (!Until(() => ShardManager.Instance.DestinationScene == room && SceneManager.GetActiveScene().name == SceneConstants.GetSceneName(room)
                && CommManager.Instance.IsConnected && PhotonNetwork.inRoom))
            {
                throw new InvalidOperationException("The player did not reach " + room + ".");
            }
        }

        /// <summary>Runs frames until the condition holds; with sleep, real time passes too (for servers on loopback).</summary>
        public static bool Until(Func<bool> condition, float seconds = 20f, bool sleep = false)
        {
            for (float t = 0; t < seconds && !condition(); t += World.FrameTime)
            {
                UnityRuntime.Step(World.FrameTime);
                if (sleep)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }
            return condition();
        }

        /// <summary>A vehicle prefab: its components, its interaction bubble, short timers.</summary>
        public static T Prefab<T>(string name) where T : MetaInteractionObject
        {
            GameObject go = Part(_prefabs, name);
            go.AddComponent<PhotonView>();
            go.AddComponent<PlayMakerFSM>();
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<bezierMove>();
            T vehicle = go.AddComponent<T>();
            vehicle.MetaInteractionOHDPrefab = Bubble();
            vehicle.TimeToAllowInteraction = 2f;
            vehicle.MaxTimeToWaitUntilInteractionIsSkipped = 3f;
            return vehicle;
        }

        public static GameObject Part(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static ParticleSystem Smoke(Component vehicle) => Part(vehicle.gameObject, "Smoke").AddComponent<ParticleSystem>();

        // The bubble prefab: a world canvas with its animator, a button and its images.
        static MetaInteractionOHD Bubble()
        {
            GameObject go = Part(_prefabs, "Bubble");
            go.AddComponent<Canvas>();
            go.AddComponent<Animator>();
            go.AddComponent<CanvasGroup>();
            MetaInteractionOHD bubble = go.AddComponent<MetaInteractionOHD>();
            bubble.BubbleButton = Part(go, "Button").AddComponent<Button>();
            bubble.BubbleButton.gameObject.AddComponent<Image>();
            bubble.FillMeterImage = Part(go, "Fill").AddComponent<Image>();
            bubble.FrameOverlayImage = Part(go, "Frame").AddComponent<Image>();
            bubble.InteractionIconImage = Part(go, "Icon").AddComponent<Image>();
            return bubble;
        }

        public static MetaInteractionOHD BubbleOf(Component vehicle) => vehicle.GetComponentInChildren<MetaInteractionOHD>();

        public static bool Showing(MetaInteractionOHD bubble) => bubble != null && bubble.GetComponent<Canvas>().enabled;

        /// <summary>The player taps the vehicle's bubble (as the host's click: refused when not interactable).</summary>
        public static void Tap(Component vehicle) => Program.Do("click " + vehicle.name + "/Bubble(Clone)/Button");

        public static FsmEvent Event(string name) => FsmEvent.GetFsmEvent(name);

        /// <summary>The local player's PlayFab id.</summary>
        public static string Me => PlayerDataManager.Instance.PlayFabId;

        /// <summary>The server's spare part for the player, then the game's own inventory refresh.</summary>
        public static void GiveSparePart()
        {
            PlayFab.Server.PlayFabServer.GrantItem(Me, "Consumable_TillyPart");
            PlayerDataManager.Instance.GetUserInventory();
            Until(() => PlayerDataManager.Instance.HasSparePart(), 5f);
        }

        public static int ServerCoins() => PlayFab.Server.PlayFabServer.GetVirtualCurrency(Me, "cn");
    }

    /// <summary>Each vehicle test boots its own game and shuts it down (the ParentView port is freed).</summary>
    public abstract class VehicleTest : IDisposable
    {
        protected VehicleTest()
        {
            World.Reset();
            Airport.Boot();
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }
    }
}
