/*
 * Runs the game's PlayMaker animation actions on two characters built alike. Against a timeline of
 * game seconds, it checks that an emote FSM placed under one character reacts only to that
 * character's animation. The FSM plays a Wave and waits for its end, sets the DroneTransition bool
 * for half a second, clears it, then fires the Wave trigger again. FinishedAnimationEvent's static
 * event records whose waves end.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using TORBENIA.MeshVR;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Services
{
    // The game's animation PlayMaker actions under the FSM stand-in: PlayAnimationStateAction,
    // StopAnimationStateAction (through the character's AnimationHandler) and SetTriggerAnimatorAction.
    [Collection("Engine")]
    public class AnimationActionTests
    {
        public AnimationActionTests()
        {
            World.Reset();
        }

        // A character whose animator has a one-second Wave (its end reported by FinishedAnimationEvent)
        // and a DroneTransition bool, as the avatar's controller does.
        private static Animator Character(string name)
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.AddParameter("Wave", AnimatorControllerParameterType.Trigger);
            controller.AddParameter("DroneTransition", AnimatorControllerParameterType.Bool);
            controller.AddState("Idle", 0f);
            controller.AddState("Wave", 1f, typeof(FinishedAnimationEvent));
            controller.AddTransition("Idle", "Wave", "Wave");
            GameObject character = new GameObject(name);
            Animator animator = character.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            character.AddComponent<AnimationHandler>();
            return animator;
        }

        [Fact]
        public void EmoteWaitsForItsOwnWaveThenHoldsAndDropsABool()
        {
            Animator mine = Character("Mine");
            Animator other = Character("Other");
            GameObject emote = new GameObject("Emote");
            // Kept inactive until the timeline reaches 0.5 s, so the FSM's first state, and the
            // wave it plays, starts then.
            emote.SetActive(false);
            // Parenting under mine is what ties the actions to that character: the asserts expect
            // mine's bool to be set and other's to stay untouched.
            emote.transform.SetParent(mine.transform);
            Fsm fsm = emote.AddComponent<PlayMakerFSM>().Fsm;
            fsm.AddState("Wave", new PlayAnimationStateAction { StateToCall = AnimationHelper.AnimationType.Wave, CallFinishAfterEndOfAnimation = true });
            fsm.AddState("Fly", new PlayAnimationStateAction { StateToCall = AnimationHelper.AnimationType.DroneTransition },
                new TORBENIAWaitAction { WaitTime = 0.5f });
            fsm.AddState("Land", new StopAnimationStateAction { StateToCall = AnimationHelper.AnimationType.DroneTransition });
            fsm.AddState("WaveAgain", new SetTriggerAnimatorAction { TriggerName = "Wave", AnimatorInstance = mine });
            fsm.AddState("Done");
            fsm.AddTransition("Wave", "FINISHED", "Fly");
            fsm.AddTransition("Fly", "FINISHED", "Land");
            fsm.AddTransition("Land", "FINISHED", "WaveAgain");
            fsm.AddTransition("WaveAgain", "FINISHED", "Done");
            List<Animator> waved = new List<Animator>();
            FinishedAnimationEvent.OnFinishedAnimation += (animator, info) => waved.Add(animator);
            try
            {
                // The other character waves first; the end of its wave does not end this emote's.
                other.SetTrigger("Wave");
                // Timeline: other waves from 0 to 1 s and mine from 0.5 to 1.5 s. At 1.3 s only
                // other's end is recorded, and the FSM still waits in Wave.
                World.Wait(0.5f);
                emote.SetActive(true);
                World.Wait(0.8f);
                Assert.Equal(new[] { other }, waved);
                Assert.Equal("Wave", fsm.ActiveStateName);

                World.Wait(0.5f);
                // At 1.8 s mine's wave has ended (at 1.5 s), so the FSM is in Fly with its
                // half-second wait running until 2.0 s.
                Assert.Equal("Fly", fsm.ActiveStateName);
                Assert.True(mine.GetBool(AnimationHelper.DroneBoolHashId));
                Assert.False(other.GetBool(AnimationHelper.DroneBoolHashId));

                World.Wait(0.7f);
                Assert.False(mine.GetBool(AnimationHelper.DroneBoolHashId));
                // At 2.5 s Land has cleared the bool and WaveAgain has triggered a second Wave.
                // That wave ends at 3.0 s, before the list is checked at 3.7 s.
                Assert.Equal("Done", fsm.ActiveStateName);
                World.Wait(1.2f);
                Assert.Equal(new[] { other, mine, mine }, waved);
            }
            finally
            {
                // Clears the static event so this test's handler does not keep collecting in later
                // tests.
                FinishedAnimationEvent.OnFinishedAnimation = null;
            }
        }
    }
}
