using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// The program from its start, as a player drives it: a new guest makes a character and plays
    /// into the first room (the host's walkthrough), then taps the screen.
    /// </summary>
    internal static class Play
    {
        /// <param name="beforeRoom">Runs once the game has booted (its resources exist), before the
        /// player makes a character: a test puts what the project's assets hold in place there.</param>
        public static PlayerAPI IntoFirstRoom(Action beforeRoom = null)
        {
            Boot();
            if (beforeRoom != null)
            {
                beforeRoom();
            }
            Do("click GuestRegisterButton");
            Until(() => CharacterCreationFlow.Instance != null && SceneManager.GetActiveScene().name == "CharacterCreation");
            foreach (string line in new[] {
                "click BoyButton", "click nextScreenButton", "click nextScreenButton",
                "type NameInputField CaptainZed", "type ParentEmailInputField parent@example.com",
                "toggle termsOfUseToggle", "toggle privacyPracticesToggle", "toggle airsideRulesToggle",
                "click nextScreenButton", "click WelcomeScreenStartPlayButton" })
            {
                Do(line);
            }
            Until(() => UIManager.Instance.LoggedInUIInstance.PlayButton.gameObject.activeInHierarchy);
            Do("click LoggedInUI/PlayButton");
            Until(() => PlayerAPI.Instance != null);
            // The avatar's first frames, and the chat service coming up.
            Until(() => CommManager.Instance.IsConnected);
            return PlayerAPI.Instance;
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
                catch (System.Net.HttpListenerException) when (attempt < 60)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// The parent approves the account (their service writes it to the player's server data)
        /// while the app is in the background; back in the app, the game reconnects and reads it.
        /// </summary>
        public static void ApprovedByParent()
        {
            PlayFab.Server.PlayFabServer.SetUserReadOnlyData(PlayerDataManager.Instance.PlayFabId, "AccountStatus", TORBENIA.Airside.CommonCode.ApprovalStatus.Approved.ToString());
            UnityRuntime.Broadcast("OnApplicationPause", true);
            UnityRuntime.Step(World.FrameTime);
            UnityRuntime.Broadcast("OnApplicationPause", false);
            Until(() => !PhotonNetwork.inRoom);
            Until(() => PhotonNetwork.inRoom && PlayerAPI.Instance != null && CommManager.Instance.IsConnected
                && PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == TORBENIA.Airside.CommonCode.ApprovalStatus.Approved);
        }

        public static void Do(string line)
        {
            Program.Do(line);
        }

        /// <summary>
        /// The avatar's animator controller, as the avatar asset holds it: sitting down on the Sit
        /// trigger, standing up (movement locked until done) on Stand, and the gestures.
        /// </summary>
        public static RuntimeAnimatorController AvatarController()
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.AddParameter("Speed", AnimatorControllerParameterType.Float);
            controller.AddParameter("Sitting", AnimatorControllerParameterType.Bool);
            foreach (string trigger in new[] { "Sit", "Stand", "Wave", "UseDevice", "StopDevice" })
            {
                controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            }
            controller.AddState("Idle", 0f);
            controller.AddState("Sitting", 0f);
            controller.AddState("StandUp", 1f, typeof(LockMovementBehaviour));
            controller.AddState("Wave", 2f);
            controller.AddState("UseDevice", 0f);
            controller.AddTransition("Idle", "Sit", "Sitting");
            controller.AddTransition("Sitting", "Stand", "StandUp");
            controller.AddTransition("Idle", "Wave", "Wave");
            controller.AddTransition(null, "UseDevice", "UseDevice");
            controller.AddTransition("UseDevice", "StopDevice", "Idle");
            return controller;
        }

        /// <summary>Runs frames (letting the loopback services answer) until the condition holds.</summary>
        public static void Until(Func<bool> condition, float seconds = 20f)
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

        /// <summary>A short tap of one finger at a screen point, as the touch screen reports it.</summary>
        public static void Tap(Vector2 screenPoint)
        {
            Input.SetTouches(new Touch { position = screenPoint, phase = TouchPhase.Began });
            UnityRuntime.Step(World.FrameTime);
            Input.SetTouches(new Touch { position = screenPoint, phase = TouchPhase.Ended });
            UnityRuntime.Step(World.FrameTime);
        }

        /// <summary>A floor under the room, named as the room's floor colliders are ("Prefix_FloorName").</summary>
        public static GameObject Floor(string name = "Floor_Concrete")
        {
            GameObject floor = new GameObject(name);
            floor.AddComponent<BoxCollider>().size = new Vector3(200f, 0.2f, 200f);
            floor.transform.position = new Vector3(0f, -0.1f, 0f);
            return floor;
        }

        /// <summary>
        /// Places the room's camera as the room's scene holds it: above and behind the spawn point,
        /// looking down on the floor (its camera rig takes that pose as its rest pose).
        /// </summary>
        public static void LookDownOnTheRoom()
        {
            Camera camera = Camera.main;
            camera.gameObject.SetActive(false);
            camera.transform.position = new Vector3(0f, 6f, -8f);
            camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -6f, 8f));
            camera.gameObject.SetActive(true);
            UnityRuntime.Step(World.FrameTime);
        }
    }
}
