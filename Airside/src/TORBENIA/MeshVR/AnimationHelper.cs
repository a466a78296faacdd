/*
 * Static lookup tables for the character animator. It precomputes hashed ids for animator
 * parameter names, maps each AnimationType that has an entry to its parameter hash, and maps each
 * WalkStyle to an AnimatorOverrideController loaded from Resources. Both maps are built on first
 * access to their property and then returned as the same shared, mutable dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TORBENIA.MeshVR
{
    public class AnimationHelper
    {
        /// <summary>
        /// Each member's name is part of its resource path, for example Zombie loads
        /// AnimatorOverrideControllers/ZombieAOC, so renaming a member changes which asset is
        /// loaded.
        /// </summary>
        public enum WalkStyle
        {
            Normal,
            Zombie,
            Flying,
            Gravity,
            Turtle
        }

        /// <summary>
        /// AnimationDictionary has entries for every member except None and Sitting; looking those
        /// two up with the indexer throws KeyNotFoundException.
        /// </summary>
        public enum AnimationType
        {
            None,
            Wave,
            Talk,
            Point,
            Happy,
            Whatever,
            UseDevice,
            Sit,
            Stand,
            Drink,
            Inspecting,
            Carrying,
            Sitting,
            Bored,
            Dance,
            Hungry,
            Tired,
            RampAgent,
            WalkieTalkie,
            Pickup,
            UseMap,
            StopDevice,
            StopMap,
            DroneTransition,
            BubbleGun
        }

        /// <summary>
        /// Names the two kinds of animator parameter an animation can use, a bool or a trigger.
        /// </summary>
        public enum AnimationFlagType
        {
            Boolean,
            Trigger
        }

        /// <summary>
        /// Computed once when the class is first used; each string has to match the animator's
        /// parameter name exactly, including case.
        /// </summary>
        public static readonly int SpeedFloatHashId = Animator.StringToHash("Speed");
        public static readonly int SittingBoolHashId = Animator.StringToHash("Sitting");
        /// <summary>
        /// Also the value stored for AnimationType.DroneTransition, the one public id that appears
        /// in AnimationDictionary.
        /// </summary>
        public static readonly int DroneBoolHashId = Animator.StringToHash("DroneTransition");
        public static readonly int AngularSpeedFloatHashId = Animator.StringToHash("AngularSpeed");

        /// <summary>
        /// These private ids are reachable only through AnimationDictionary; the stand-up id hashes
        /// the name Stand.
        /// </summary>
        private static readonly int SitTriggerHashId = Animator.StringToHash("Sit");
        private static readonly int WaveTriggerHashId = Animator.StringToHash("Wave");
        private static readonly int TalkTriggerHashId = Animator.StringToHash("Talk");
        private static readonly int DrinkTriggerHashId = Animator.StringToHash("Drink");
        private static readonly int PointTriggerHashId = Animator.StringToHash("Point");
        private static readonly int StandUpTriggerHashId = Animator.StringToHash("Stand");
        private static readonly int HappyTriggerHashId = Animator.StringToHash("Happy");
        private static readonly int WhateverTriggerHashId = Animator.StringToHash("Whatever");
        private static readonly int UseDeviceTriggerHashId = Animator.StringToHash("UseDevice");
        private static readonly int StopDeviceTriggerHashId = Animator.StringToHash ("StopDevice");
        private static readonly int InspectingTriggerHashId = Animator.StringToHash("Inspecting");
        private static readonly int CarryingTriggerHashId = Animator.StringToHash("Carrying");
        private static readonly int BoredTriggerHashId = Animator.StringToHash("Bored");
        private static readonly int DanceTriggerHashId = Animator.StringToHash("Dance");
        private static readonly int HungryTriggerHashId = Animator.StringToHash("Hungry");
        private static readonly int TiredTriggerHashId = Animator.StringToHash("Tired");
        private static readonly int RampAgentTriggerHashId = Animator.StringToHash("RampAgent");
        private static readonly int WalkieTalkieTriggerHashId = Animator.StringToHash("WalkieTalkie");
        private static readonly int PickupTriggerHashId = Animator.StringToHash("Pickup");
        private static readonly int UseMapTriggerHashId = Animator.StringToHash("UseMap");
        private static readonly int StopMapTriggerHashId = Animator.StringToHash("StopMap");
        private static readonly int BubbleGunTriggerHashId = Animator.StringToHash("BubbleGun");


        /// <summary>
        /// Null until the AnimationDictionary getter first runs.
        /// </summary>
        private static Dictionary<AnimationType, int> _animationDictionary;
        private static Dictionary<AnimationType, AnimationFlagType> _animationFlagTypeDictionary;

        /// <summary>
        /// Builds the map on the first read and afterwards returns that same instance, so changes a
        /// caller makes to it are seen by every other caller.
        /// </summary>
        public static Dictionary<AnimationType, int> AnimationDictionary
        {
            get
            {
                if (_animationDictionary == null)
                {
                    InitAnimationDictionary();
                }
                return _animationDictionary;
            }
        }

        /// <summary>
        /// Folder searched inside the project's Resources folders; asset names are the walk style
        /// name followed by AOC.
        /// </summary>
        private static readonly string AOC_FOLDER_NAME = "AnimatorOverrideControllers";
        private static Dictionary<WalkStyle, AnimatorOverrideController> _animatorOverrideDictionary;

        /// <summary>
        /// Loads all five override controllers together on the first read.
        /// </summary>
        public static Dictionary<WalkStyle, AnimatorOverrideController> AnimatorOverridesDictionary
        {
            get
            {
                if (_animatorOverrideDictionary == null)
                {
                    InitAnimatorOverrideDictionary();
                }
                return _animatorOverrideDictionary;
            }
        }

        private static void InitAnimationDictionary()
        {
            // Each entry maps an AnimationType to the hash of its parameter; a duplicate key here
            // would make the initializer throw on first access.
            _animationDictionary =
                new Dictionary<AnimationType, int>()
                {
                    {AnimationType.Sit, SitTriggerHashId },
                    {AnimationType.Talk, TalkTriggerHashId},
                    {AnimationType.Wave, WaveTriggerHashId },
                    {AnimationType.Drink, DrinkTriggerHashId },
                    {AnimationType.Point, PointTriggerHashId },
                    {AnimationType.Stand, StandUpTriggerHashId },
                    {AnimationType.Happy, HappyTriggerHashId },
                    {AnimationType.Whatever, WhateverTriggerHashId },
                    {AnimationType.UseDevice, UseDeviceTriggerHashId},
                    {AnimationType.Inspecting, InspectingTriggerHashId},
                    {AnimationType.Carrying, CarryingTriggerHashId},
                    {AnimationType.Bored, BoredTriggerHashId},
                    {AnimationType.Dance, DanceTriggerHashId},
                    {AnimationType.Hungry, HungryTriggerHashId},
                    {AnimationType.Tired, TiredTriggerHashId},
                    {AnimationType.RampAgent, RampAgentTriggerHashId},
                    {AnimationType.WalkieTalkie, WalkieTalkieTriggerHashId},
                    {AnimationType.Pickup, PickupTriggerHashId},
                    {AnimationType.UseMap, UseMapTriggerHashId},
                    {AnimationType.StopDevice, StopDeviceTriggerHashId},
                    {AnimationType.StopMap, StopMapTriggerHashId},
                    {AnimationType.DroneTransition, DroneBoolHashId},
                    {AnimationType.BubbleGun, BubbleGunTriggerHashId}
                };
        }

        /// <summary>
        /// Resources.Load returns null for a missing asset, so a style's key is present even when
        /// its controller is null, and callers may receive null.
        /// </summary>
        private static void InitAnimatorOverrideDictionary()
        {
            _animatorOverrideDictionary = new Dictionary<WalkStyle, AnimatorOverrideController>()
            {
                { WalkStyle.Normal, Resources.Load<AnimatorOverrideController>(string.Format("{0}/{1}AOC", AOC_FOLDER_NAME, WalkStyle.Normal.ToString())) },
                { WalkStyle.Zombie, Resources.Load<AnimatorOverrideController>(string.Format("{0}/{1}AOC", AOC_FOLDER_NAME, WalkStyle.Zombie.ToString())) },
                { WalkStyle.Flying, Resources.Load<AnimatorOverrideController>(string.Format("{0}/{1}AOC", AOC_FOLDER_NAME, WalkStyle.Flying.ToString())) },
                { WalkStyle.Gravity, Resources.Load<AnimatorOverrideController>(string.Format("{0}/{1}AOC", AOC_FOLDER_NAME, WalkStyle.Gravity.ToString())) },
                { WalkStyle.Turtle, Resources.Load<AnimatorOverrideController>(string.Format("{0}/{1}AOC", AOC_FOLDER_NAME, WalkStyle.Turtle.ToString())) }
            };
        }
    }
}
