/*
 * Covers how a player who joins a shard's room gets the landing flow. The joiner publishes a
 * RequestLandingFlowStateMessage on the shard channel. The master answers privately with separate
 * messages for the airport, the plane, Andy and Tilly. The joiner takes the airport state from the
 * first peer to reply and records that peer in AcceptingRepliesBy. An Andy state that arrives
 * earlier is held back until then, and replies from anyone else are ignored. With no answer, the
 * joiner asks three times, then stops waiting and keeps its own state. JoinAfterAnotherPlayer sets
 * up the case where the local player is not the master.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Andy = AndyController.AndyInteraction;

namespace Airside.Tests.Airport
{
    /// <summary>A joining player gets the landing flow from the shard's master client.</summary>
    [Collection("Engine")]
    public class StateSyncTests : GameTest
    {
        /// <summary>
        /// Id of the remote player who already holds the room, so it is the master and the expected
        /// value of AcceptingRepliesBy.
        /// </summary>
        const string Master = "P-MASTER";

        /// <summary>
        /// The local player's id is where the private replies are addressed.
        /// </summary>
        static string Me => PlayerDataManager.Instance.PlayFabId;

        // Another player already holds the shard's first room (made as the game makes rooms), so this one joins it, not as master.
        ChatPeer JoinAfterAnotherPlayer()
        {
            PhotonServer.AddRemotePlayer("Live_Alpha_Workshop", "Remote", Master, new RoomOptions { isOpen = true, isVisible = true, maxPlayers = 20 });
            var master = new ChatPeer(Master, "Alpha");
            AirportManager.Instance.PlanePrefabs = new[] { AirportGame.PlanePrefab("Jumbo", GameConstants.PlanePhotonId.Plane01, 2) };
            Game.NewGuestIntoRoom();
            // Every test using this helper relies on the local player not being master; a master
            // would not wait for anyone's reply.
            Assert.False(PhotonNetwork.isMasterClient);
            return master;
        }

        [Fact]
        public void MasterAnswersAJoinersRequestWithTheFlowAndEachPart()
        {
            // Alone in the room, the local player is the master here and must answer the joiner.
            Game.NewGuestIntoRoom();
            World.Wait(10.5f);
            AndyController.Instance.AddJob(Andy.FrankFood);
            var joiner = new ChatPeer("P-JOINER", "Alpha");

            joiner.Publish("Alpha", new RequestLandingFlowStateMessage());
            World.Wait(0.2f);

            // Assert.Single also proves that each part is sent exactly once per request.
            AirportStateMessage airport = Assert.Single(joiner.Private<AirportStateMessage>());
            Assert.Equal(AirportFlowState.Started, airport.AirportFlowStateData);
            Assert.Equal(0, airport.CurrentActivePlaneIndex);
            Assert.Equal(0, airport.CurrentActivePlaneSkin);
            Assert.Equal(0f, airport.TimeRemaningToNextLaunch);
            PlaneStateMessage plane = Assert.Single(joiner.Private<PlaneStateMessage>());
            Assert.Equal(PlaneState.Landing, plane.CurrentPlaneState);
            AndyStateMessage andy = Assert.Single(joiner.Private<AndyStateMessage>());
            Assert.Equal(new[] { Andy.FrankFood }, andy.JobList);
            Assert.Single(joiner.Private<TillyStateMessage>());
        }

        [Fact]
        public void JoinerTakesTheFirstRepliersFlowAndAndysBufferedState()
        {
            ChatPeer master = JoinAfterAnotherPlayer();
            AirportManager airport = AirportManager.Instance;
            // Exactly one request within 2 s: the joiner has asked once and has not yet retried.
            Assert.True(World.WaitUntil(() => master.Public<RequestLandingFlowStateMessage>().Count == 1, 2f));
            Assert.True(airport._isWaitingForAirportFlowReply);

            // Andy's part arrives first and waits until the flow names who is answering.
            master.Tell(Me, new AndyStateMessage
            {
                FsmActiveStateName = "Idle", JobList = new List<Andy> { Andy.FrankFood, Andy.GallonFuelling },
                CurrentAndyScene = SceneConstants.Scene.Airfield, Position = new Vector3(3, 0, 4)
            });
            World.Wait(0.2f);
            // Andy is still in the Office because his state is held until the flow message names a
            // replier.
            Assert.Equal(SceneConstants.Scene.Office, AndyController.Instance.AndysInRoom);
            master.Tell(Me, new AirportStateMessage { AirportFlowStateData = AirportFlowState.None, TimeRemaningToNextLaunch = 120f, CurrentFlowDuration = 40f });
            World.Wait(0.2f);

            Assert.Equal(Master, airport.AcceptingRepliesBy);
            Assert.False(airport._isWaitingForAirportFlowReply);
            Assert.Equal(SceneConstants.Scene.Airfield, AndyController.Instance.AndysInRoom);
            Assert.Equal(new Vector3(3, 0, 4), AndyController.Instance.transform.position);
            // Between landings the countdown goes on from the master's time, and Andy works the master's queue.
            World.Wait(10f);
            // 120 s from the master, minus about 10.2 s waited since the reply, gives about 109.8,
            // hence the range 108–110.
            Assert.InRange(airport.TimeToNextLanding, 108, 110);
            Assert.Equal(Andy.FrankFood, AndyController.Instance.CurrentJob);

            // A later reply from someone else changes nothing.
            new ChatPeer("P-LATE", "Alpha").Tell(Me, new AirportStateMessage { AirportFlowStateData = AirportFlowState.Started });
            World.Wait(0.2f);
            Assert.Equal(AirportFlowState.None, airport.AirportFlowStateInstance);
            Assert.Equal(Master, airport.AcceptingRepliesBy);
        }

        [Fact]
        public void UnansweredJoinerAsksThreeTimesThenKeepsItsOwnState()
        {
            ChatPeer master = JoinAfterAnotherPlayer();
            AirportManager airport = AirportManager.Instance;

            AirportGame.Fast(25f);
            // Three requests within 25 s while still waiting; after 10 s more the joiner gives up
            // without sending a fourth.
            Assert.Equal(3, master.Public<RequestLandingFlowStateMessage>().Count);
            Assert.True(airport._isWaitingForAirportFlowReply);
            AirportGame.Fast(10f);
            Assert.False(airport._isWaitingForAirportFlowReply);
            Assert.Equal(3, master.Public<RequestLandingFlowStateMessage>().Count);

            master.Tell(Me, new AirportStateMessage { AirportFlowStateData = AirportFlowState.Started, TimeRemaningToNextLaunch = 50f });
            World.Wait(0.2f);
            // Once waiting has stopped, even the master's reply is refused: no replier is recorded
            // and the flow stays None rather than Started.
            Assert.Equal(string.Empty, airport.AcceptingRepliesBy);
            Assert.Equal(AirportFlowState.None, airport.AirportFlowStateInstance);
        }
    }
}
