/*
 * Runs Andy's and Tilly's job flow in a booted airport room, with their PlayMaker FSMs built in
 * code by BuildFsms when the NPCs spawn. The constructor subscribes to the static finish events,
 * boots a new guest, and waits until the first plane is landing, because a landing clears the
 * queues. Dispose removes those subscriptions. Each test triggers a job through Frank's state,
 * AddJob or an FSM event, then checks the recorded finishes, the NPCInteractionMessage the peer on
 * the Alpha channel receives, and which Roger or Tilly playlist played.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;
using Andy = AndyController.AndyInteraction;
using Tilly = TillyController.TillyInteraction;

namespace Airside.Tests.Airport
{
    /// <summary>Andy's and Tilly's job queues, their FSM actions, and Roger's lines about them.</summary>
    [Collection("Engine")]
    public class NpcJobsTests : GameTest
    {
        /// <summary>
        /// Every job the static finish events report, in order; tests compare these lists with the
        /// expected sequence.
        /// </summary>
        readonly List<Andy> _andyFinished = new List<Andy>();
        readonly List<Tilly> _tillyFinished = new List<Tilly>();
        ChatPeer _peer;
        /// <summary>
        /// Created after the boot under the names the assertions use; CurrentClip and the audio
        /// history show which line played.
        /// </summary>
        PlaylistController _rogerThanks;
        PlaylistController _rogerAsksForHelp;

        public NpcJobsTests()
        {
            // Heard before the vehicles subscribe, as the first listener.
            AndyController.OnAndyFinishingAction += _andyFinished.Add;
            TillyController.OnTillyFinishingAction += _tillyFinished.Add;
            AirportManager.Instance.TillyPrefab.MaxSpareParts = 4; // a full shelf: no restocking here
            // Queued before the boot so the FSMs are built when the NPCs spawn in the new room.
            Game.OnSpawned(BuildFsms);
            Game.NewGuestIntoRoom();
            // The jobs belong to a plane's visit: a landing clears the queues, so they start after it.
            World.Wait(10.5f);
            Assert.Equal(PlaneState.Landing, AirportManager.Instance.CurrentActivePlane.CurrentPlaneState);
            // Joins the Alpha channel after the landing; the tests read the shard's NPC messages
            // from it.
            _peer = new ChatPeer("P-OTHER", "Alpha");
            _rogerThanks = new GameObject("RogerThanksTeam_AP").AddComponent<PlaylistController>();
            _rogerAsksForHelp = new GameObject("RogerWaitingForPlayersToHelp_AP").AddComponent<PlaylistController>();
        }

        public override void Dispose()
        {
            // The events are static, so without these removals a finished test's lists would keep
            // filling during later tests; removing the same method group works because delegates
            // compare by target and method.
            AndyController.OnAndyFinishingAction -= _andyFinished.Add;
            TillyController.OnTillyFinishingAction -= _tillyFinished.Add;
            base.Dispose();
        }

        // The NPCs' FSMs (assets in the game), built from the game's own actions: each job event
        // leads to a check, the work, and the end of the job.
        static void BuildFsms()
        {
            // One shared event: a check action raises it when the job is already finished,
            // skipping the work.
            FsmEvent jobDone = FsmEvent.GetFsmEvent("JobDone");
            // States are named after the job enums' ToString, and BuildFsm adds a global
            // transition into each under its own name; GoToAirfield and Talk are entered only by
            // name in the last test and lead nowhere.
            Fsm andy = AirportGame.BuildFsm(AndyController.Instance, "Idle",
                (Andy.FrankFood.ToString(), new FsmStateAction[] { new AndyUpdateCurrentRoomAction { CurrentAndyScene = SceneConstants.Scene.Airfield }, new AndyCheckJobFinished { EventIfJobDone = jobDone } }),
                (Andy.LssRefuelling.ToString(), new FsmStateAction[] { new AndyCheckJobFinished { EventIfJobDone = jobDone }, new TORBENIAWaitAction { WaitTime = 4f } }),
                ("Work", new FsmStateAction[] { new AndyFinishInteraction() }),
                ("End", new FsmStateAction[] { new AndyEndJob() }),
                ("GoToAirfield", new FsmStateAction[] { new AndyUpdateCurrentRoomAction { CurrentAndyScene = SceneConstants.Scene.Airfield } }));
            // FrankFood sets Andy's room to the Airfield, then checks; FINISHED leads to Work,
            // JobDone skips to End, and both reach Idle.
            andy.AddTransition(Andy.FrankFood.ToString(), "FINISHED", "Work");
            andy.AddTransition(Andy.FrankFood.ToString(), "JobDone", "End");
            // LssRefuelling checks, then waits 4 s; it has only a FINISHED transition, into Work.
            andy.AddTransition(Andy.LssRefuelling.ToString(), "FINISHED", "Work");
            andy.AddTransition("Work", "FINISHED", "End");
            andy.AddTransition("End", "FINISHED", "Idle");

            Fsm tilly = AirportGame.BuildFsm(TillyController.Instance, "Idle",
                (Tilly.FixFrank.ToString(), new FsmStateAction[] { new TillyCheckJobFinished { EventIfJobDone = jobDone }, new TillyCreatePart() }),
                ("Deliver", new FsmStateAction[] { new TillyFinishInteractionAction() }),
                ("Back", new FsmStateAction[] { new TillyReleasePart(), new TillyEndJob() }),
                ("Talk", new FsmStateAction[] { new PlayTillyRandomClipFromPlaylist { PlaylistName = TillyController.DialoguePlaylistName.TillyNeedsToGoToALocation, PlayOverPaIfNotInSameRoom = true } }));
            // FixFrank checks and creates a part, Deliver finishes the interaction, Back releases
            // the part and ends the job; a job already done goes straight to Back, so the part is
            // still released.
            tilly.AddTransition(Tilly.FixFrank.ToString(), "FINISHED", "Deliver");
            tilly.AddTransition(Tilly.FixFrank.ToString(), "JobDone", "Back");
            tilly.AddTransition("Deliver", "FINISHED", "Back");
            tilly.AddTransition("Back", "FINISHED", "Idle");
        }

        /// <summary>
        /// Counts audio history entries played from the help playlist's transform, that is, how
        /// often Roger asked for help.
        /// </summary>
        int RogerAskedForHelp() => MasterAudio.History.Count(s => s.Source == _rogerAsksForHelp.transform);

        [Fact]
        public void AndyFinishesFranksFoodNobodyClickedAndTellsTheShard()
        {
            AndyController andy = AndyController.Instance;
            // Shows Frank's food bubble; nothing in this test clicks it.
            FrankCar.Instance.UpdateFrankState(FrankState.ShowFoodInteraction);

            // Nobody clicks the bubble for 10 seconds, so Frank queues the job; Andy takes it within 5.
            World.Wait(10.5f);
            Assert.True(World.WaitUntil(() => _andyFinished.Count > 0, 6f));
            Assert.Equal(new[] { Andy.FrankFood }, _andyFinished);
            // The FrankFood state's first action set Andy's room to the Airfield.
            Assert.Equal(SceneConstants.Scene.Airfield, andy.AndysInRoom);
            // One broadcast, because this client's Andy finished the job.
            NPCInteractionMessage told = Assert.Single(_peer.Public<NPCInteractionMessage>());
            Assert.Equal(MetaInteractionsManager.MetaInteraction.AndyFinishJob, told.MetaInteraction);
            // The job is sent as its enum value cast to int.
            Assert.Equal((int)Andy.FrankFood, told.InteractionType);

            // Gives the FSM time to pass through End back to Idle before the job and the state are
            // read.
            World.Wait(0.2f);
            Assert.Equal(Andy.None, andy.CurrentJob);
            Assert.Equal("Idle", andy.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.Equal("Dialogue/RogerThanksTeam/AA_DIAL_ROGER_Thanks_andy_AP", _rogerThanks.CurrentClip);
        }

        [Fact]
        public void AndysQueueKeepsOneOfEachJobAndAcceptsAnotherPlayersFinish()
        {
            AndyController andy = AndyController.Instance;
            andy.AddJob(Andy.LssRefuelling);
            // The duplicate is dropped, leaving one LssRefuelling in the queue.
            andy.AddJob(Andy.LssRefuelling);
            // One waiting job is not enough for Roger to ask.
            Assert.Equal(0, RogerAskedForHelp());
            // A second job waiting makes Roger ask the players for help.
            andy.AddJob(Andy.LssMaintenance);
            Assert.Equal(1, RogerAskedForHelp());

            // 5.5 s covers Andy's pick-up, which takes up to 5 s.
            Assert.True(World.WaitUntil(() => andy.CurrentJob == Andy.LssRefuelling, 5.5f));
            // Another player's Andy finished this job: it ends here once, without a second broadcast.
            _peer.Publish("Alpha", new NPCInteractionMessage { MetaInteraction = MetaInteractionsManager.MetaInteraction.AndyFinishJob, InteractionType = (int)Andy.LssRefuelling });
            World.Wait(0.5f);
            Assert.Equal(new[] { Andy.LssRefuelling }, _andyFinished);
            // Past the state's 4 s wait the list still holds one entry, so the local FSM did not
            // finish the job again, and the shard received no broadcast.
            World.Wait(4f);
            Assert.Equal(new[] { Andy.LssRefuelling }, _andyFinished);
            Assert.Empty(_peer.Public<NPCInteractionMessage>());

            // The next queued job comes up, and a finish for another job still reaches the vehicles.
            Assert.True(World.WaitUntil(() => andy.CurrentJob == Andy.LssMaintenance, 5.5f));
            // GallonFuelling is not Andy's current job, yet its finish is still raised while the
            // current job stays LssMaintenance.
            _peer.Publish("Alpha", new NPCInteractionMessage { MetaInteraction = MetaInteractionsManager.MetaInteraction.AndyFinishJob, InteractionType = (int)Andy.GallonFuelling });
            World.Wait(0.5f);
            Assert.Equal(new[] { Andy.LssRefuelling, Andy.GallonFuelling }, _andyFinished);
            Assert.Equal(Andy.LssMaintenance, andy.CurrentJob);
        }

        [Fact]
        public void TillyBringsAPartForBrokenFrankAndTellsTheShard()
        {
            TillyController tilly = TillyController.Instance;
            FrankCar.Instance.UpdateFrankState(FrankState.ShowBreakingInteraction);

            // As with Andy, nobody clicks Frank for 10 s, so the job is queued and Tilly takes it.
            World.Wait(10.5f);
            Assert.True(World.WaitUntil(() => _tillyFinished.Count > 0, 6f));
            Assert.Equal(new[] { Tilly.FixFrank }, _tillyFinished);
            NPCInteractionMessage told = Assert.Single(_peer.Public<NPCInteractionMessage>());
            Assert.Equal(MetaInteractionsManager.MetaInteraction.TillyFinishJob, told.MetaInteraction);
            Assert.Equal((int)Tilly.FixFrank, told.InteractionType);
            World.Wait(0.2f);
            // After Back the job is cleared and Roger thanks Tilly.
            Assert.Equal(Tilly.None, tilly.CurrentJob);
            Assert.Equal("Dialogue/RogerThanksTeam/AA_DIAL_ROGER_Thanks_tilly_AP", _rogerThanks.CurrentClip);
        }

        [Fact]
        public void TillysLinesPlayInTheRoomSheIsInWhereverAndyIs()
        {
            // The room change happens on the event, within the same call, so Andy is out on the
            // Airfield before the player travels to the warehouse.
            AndyController.Instance.GetComponent<PlayMakerFSM>().SendEvent("GoToAirfield");
            Assert.Equal(SceneConstants.Scene.Airfield, AndyController.Instance.AndysInRoom);
            Game.TravelTo(SceneConstants.Scene.Warehouse);
            // The plain name is the in-room playlist and the _AP one plays over the PA; Talk's
            // action uses the PA only when Tilly is not in the player's room.
            PlaylistController inRoom = new GameObject("TillyNeedsToGoToALocation").AddComponent<PlaylistController>();
            PlaylistController overPa = new GameObject("TillyNeedsToGoToALocation_AP").AddComponent<PlaylistController>();

            // The player is in the warehouse with Tilly (Andy is out on the airfield): she is heard in the room.
            TillyController.Instance.GetComponent<PlayMakerFSM>().SendEvent("Talk");
            // Heard once in the room and never over the PA, even though Andy is elsewhere.
            Assert.Equal(1, MasterAudio.History.Count(s => s.Source == inRoom.transform));
            Assert.Equal(0, MasterAudio.History.Count(s => s.Source == overPa.transform));
        }
    }
}
