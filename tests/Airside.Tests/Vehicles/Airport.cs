using System;
using HutongGames.PlayMaker;
using SWS;
using UnityEngine;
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
        /// <summary>Walks the guest in, the spawned vehicle's FSM built before its Start; then goes to the room.</summary>
        public static T Enter<T>(SceneConstants.Scene room, Func<T> spawned, Action<T, Fsm> buildFsm) where T : MonoBehaviour
        {
            Game.OnSpawned(() => buildFsm(spawned(), spawned().GetComponent<PlayMakerFSM>().Fsm));
            Game.NewGuestIntoRoom();
            T vehicle = spawned();
            Fsm fsm = vehicle.GetComponent<PlayMakerFSM>().Fsm;
            Game.Until(() => fsm.ActiveStateName.Length > 0);
            if (room != SceneConstants.Scene.Workshop)
            {
                Game.TravelTo(room);
            }
            // The first plane of a new shard lands ten seconds after the player arrived, and every vehicle
            // resets for it: the test starts after that landing (if the planes land at all).
            World.WaitUntil(() => AirportManager.Instance.AirportFlowStateInstance != AirportFlowState.None, 11f);
            return vehicle;
        }

        /// <summary>A vehicle prefab: its components, its interaction bubble, short timers.</summary>
        public static T Prefab<T>(string name) where T : MetaInteractionObject
        {
            GameObject go = Game.Prefab(name);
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

        public static ParticleSystem Smoke(Component vehicle) => Game.Child(vehicle.gameObject, "Smoke").AddComponent<ParticleSystem>();

        // The bubble prefab: a world canvas with its animator, a button and its images.
        static MetaInteractionOHD Bubble()
        {
            GameObject go = Game.Prefab("Bubble");
            go.AddComponent<Canvas>();
            go.AddComponent<Animator>();
            go.AddComponent<CanvasGroup>();
            MetaInteractionOHD bubble = go.AddComponent<MetaInteractionOHD>();
            bubble.BubbleButton = Game.Child(go, "Button").AddComponent<Button>();
            bubble.BubbleButton.gameObject.AddComponent<Image>();
            bubble.FillMeterImage = Game.Child(go, "Fill").AddComponent<Image>();
            bubble.FrameOverlayImage = Game.Child(go, "Frame").AddComponent<Image>();
            bubble.InteractionIconImage = Game.Child(go, "Icon").AddComponent<Image>();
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
            World.WaitUntil(() => PlayerDataManager.Instance.HasSparePart(), 5f);
        }

        public static int ServerCoins() => PlayFab.Server.PlayFabServer.GetVirtualCurrency(Me, "cn");
    }
}
