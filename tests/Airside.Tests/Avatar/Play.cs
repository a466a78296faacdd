using UnityEngine;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// What the avatar's asset and the room's scene hold for the avatar tests: the avatar's animator
    /// controller, a floor under the room, and the room's camera looking down on it.
    /// </summary>
    internal static class Play
    {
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

        /// <summary>The avatar asset with that controller.</summary>
        public static void UseAvatarController()
        {
            Resources.Load<PlayerAPI>("Avatar").GetComponent<Animator>().runtimeAnimatorController = AvatarController();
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
