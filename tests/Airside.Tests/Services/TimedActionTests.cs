/*
 * Drives timed actions through PlayMaker FSMs built in code on bare game objects, with World.Wait
 * advancing time between the checks. States are chained by FINISHED or named events, so the active
 * state name shows when each action has ended. The wait action puts a timer child, named after its
 * owner, under the object; the tests find and count that child to see the timer come and go. The
 * scale test also passes the starting scale from one state to the next through a shared
 * FsmVector3.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Services
{
    // The game's timed PlayMaker actions under the FSM stand-in: TORBENIAWaitAction,
    // LerpScaleAction (both on TORBENIAWait timers), StartVFXAction and StopVFXAction.
    [Collection("Engine")]
    public class TimedActionTests
    {
        public TimedActionTests()
        {
            World.Reset();
        }

        [Fact]
        public void WaitThenGrowAndShrinkBackToTheOriginalSize()
        {
            GameObject balloon = new GameObject("Balloon");
            Fsm fsm = balloon.AddComponent<PlayMakerFSM>().Fsm;
            // Grow writes the scale it started from into this variable, and Shrink uses the same
            // variable as its target. That is why Shrink's DesiredSize is the variable itself.
            FsmVector3 original = fsm.AddVariable(new FsmVector3("OriginalSize"));
            fsm.AddState("Wait", new TORBENIAWaitAction { WaitTime = 1f });
            fsm.AddState("Grow", new LerpScaleAction { GameObjectToScale = balloon, DesiredSize = new Vector3(2f, 2f, 2f), LerpSpeed = 0.1f, OriginalSize = original });
            fsm.AddState("Shrink", new LerpScaleAction { GameObjectToScale = balloon, DesiredSize = original, LerpSpeed = 0.3f });
            fsm.AddState("Done");
            fsm.AddTransition("Wait", "FINISHED", "Grow");
            fsm.AddTransition("Grow", "FINISHED", "Shrink");
            fsm.AddTransition("Shrink", "FINISHED", "Done");

            // 0.9 s is just short of the 1 s WaitTime, so the timer child is still present.
            World.Wait(0.9f);
            Assert.Equal("Wait", fsm.ActiveStateName);
            Assert.NotNull(balloon.transform.Find("TORBENIAWaitTimerForBalloon"));
            // At 1.1 s the wait has ended, the FSM is in Grow and the timer child has been
            // removed.
            World.Wait(0.2f);
            Assert.Equal("Grow", fsm.ActiveStateName);
            Assert.Null(balloon.transform.Find("TORBENIAWaitTimerForBalloon"));

            // Ten steps of a tenth, one every 0.1 s (or the frame after), land exactly on the desired size.
            World.Wait(0.5f);
            // Halfway through its steps from 1 toward 2, the scale is near 1.5. The range allows
            // for steps that land a frame late.
            Assert.InRange(balloon.transform.localScale.x, 1.3f, 1.7f);
            Assert.True(World.WaitUntil(() => balloon.transform.localScale == new Vector3(2f, 2f, 2f), 1.5f));
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Shrink", 0.2f));
            // Grow recorded the balloon's starting scale, (1,1,1), before changing it.
            Assert.Equal(Vector3.one, original.Value);
            // Steps of three tenths stop on the original size rather than passing it.
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Done", 1.5f));
            Assert.True(balloon.transform.localScale == Vector3.one);
            // The TORBENIAWait component the scale actions used is gone once Shrink has finished.
            Assert.Null(balloon.GetComponent<TORBENIAWait>());
        }

        [Fact]
        public void WaitLeftEarlyDoesNotCutTheNextWaitShort()
        {
            GameObject npc = new GameObject("Npc");
            Fsm fsm = npc.AddComponent<PlayMakerFSM>().Fsm;
            fsm.AddState("Idle");
            fsm.AddState("Wait", new TORBENIAWaitAction { WaitTime = 2f });
            fsm.AddState("Done");
            fsm.AddTransition("Idle", "Go", "Wait");
            fsm.AddTransition("Wait", "Stop", "Idle");
            fsm.AddTransition("Wait", "FINISHED", "Done");
            // Go at 0.1 s starts a 2 s wait that would end at 2.1 s. Stop at 0.6 s leaves it, and
            // Go at 1.1 s starts a new wait that must last until 3.1 s.
            World.Wait(0.1f);

            fsm.Event("Go");
            World.Wait(0.5f);
            fsm.Event("Stop");
            World.Wait(0.5f);
            fsm.Event("Go");

            // The first wait would have ended 2 s after it began; the second one runs its full 2 s.
            World.Wait(1.5f);
            // At 2.6 s the first wait's end at 2.1 s has passed, yet the state is still Wait.
            Assert.Equal("Wait", fsm.ActiveStateName);
            // Only one timer child exists, so the abandoned wait left no timer alongside the new
            // one.
            Assert.Equal(1, npc.transform.childCount);
            World.Wait(0.6f);
            // At 3.2 s the new wait's end at 3.1 s has passed.
            Assert.Equal("Done", fsm.ActiveStateName);
        }

        [Fact]
        public void VfxPlaysAfterItsDelayForItsTimeOrUntilStopped()
        {
            GameObject smoke = new GameObject("Smoke");
            ParticleSystem particles = smoke.AddComponent<ParticleSystem>();
            Fsm fsm = smoke.AddComponent<PlayMakerFSM>().Fsm;
            // Puff starts its effect after 0.5 s and plays it for 1 s. Burn has neither a delay
            // nor a play time.
            fsm.AddState("Puff", new StartVFXAction { FsmParticleSystemObject = new FsmOwnerDefault(), FsmMonoBehaviour = new FsmOwnerDefault(), DelayToStart = 0.5f, VfxTotalPlayTime = 1f });
            fsm.AddState("Burn", new StartVFXAction { FsmParticleSystemObject = new FsmOwnerDefault(), FsmMonoBehaviour = new FsmOwnerDefault() });
            fsm.AddState("Out", new StopVFXAction { FsmParticleSystemObject = new FsmOwnerDefault(), FsmMonoBehaviour = new FsmOwnerDefault(), DelayToStop = 0.5f });
            fsm.AddState("Done");
            fsm.AddTransition("Puff", "FINISHED", "Burn");
            fsm.AddTransition("Burn", "FINISHED", "Out");
            fsm.AddTransition("Out", "FINISHED", "Done");

            // 0.4 s is still inside the 0.5 s DelayToStart.
            World.Wait(0.4f);
            Assert.False(particles.isPlaying);
            World.Wait(0.2f);
            Assert.True(particles.isPlaying);
            Assert.Equal("Puff", fsm.ActiveStateName);

            // Without a play time the effect keeps running into the next state, which stops it.
            World.Wait(1.1f);
            // At 1.7 s Puff's play time is over and Burn has already finished. Out is now waiting
            // its 0.5 s before stopping the effect.
            Assert.Equal("Out", fsm.ActiveStateName);
            Assert.True(particles.isPlaying);
            World.Wait(0.6f);
            Assert.False(particles.isPlaying);
            Assert.Equal("Done", fsm.ActiveStateName);
        }
    }
}
