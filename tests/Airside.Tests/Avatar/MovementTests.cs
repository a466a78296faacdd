using System;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// The movement rules the game's scripts rely on: a locked avatar ignores moves, a walk
    /// reports when close and when there, a lock stops the walk, and a forced turn reports its end.
    /// </summary>
    [Collection("Engine")]
    public class MovementTests : IDisposable
    {
        public MovementTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void LockedAvatarStaysScriptedWalksReportAndForcedTurnsEnd()
        {
            Game.Boot();
            Resources.Load<PlayerMovement>("Avatar").RotationSpeed = 5f;
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            PlayerMovement movement = avatar.PlayerMovement;
            NavMeshAgent agent = avatar.GetComponent<NavMeshAgent>();
            PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            World.Wait(0.1f);

            // A menu locks the avatar: moves are refused and nothing is sent.
            movement.ToggleMovement(false);
            Assert.False(movement.CanMove);
            int sent = PhotonServer.SentToOthers.Count;
            Assert.False(movement.SetTargetPosition(new Vector3(5f, 0f, 0f)));
            Assert.False(agent.hasPath);
            Assert.Equal(sent, PhotonServer.SentToOthers.Count);

            // A scripted walk that locks the avatar on its way: "close" first, then "there", once each.
            movement.ToggleMovement(true);
            int close = 0, there = 0;
            Assert.True(movement.SetTargetPosition(new Vector3(5f, 0f, 0f), () => there++, true, () => close++));
            Assert.False(movement.CanMove);
            Assert.Equal("SetTargetPositionLogic", PhotonServer.SentToOthers[PhotonServer.SentToOthers.Count - 1].MethodName);
            Assert.True(World.WaitUntil(() => there == 1, 10f));
            Assert.Equal(1, close);
            World.Wait(0.5f);
            Assert.Equal(1, there);

            // Locking mid-walk stops the avatar where it is and drops its callbacks.
            movement.ToggleMovement(true);
            bool reached = false;
            movement.SetTargetPosition(new Vector3(-20f, 0f, 0f), () => reached = true);
            World.Wait(0.5f);
            movement.ToggleMovement(false);
            Vector3 stoppedAt = avatar.transform.position;
            World.Wait(1f);
            Assert.False(agent.hasPath);
            Assert.Equal(stoppedAt, avatar.transform.position);
            Assert.False(reached);

            // A forced look turns the avatar to face the point, then says so.
            bool turned = false;
            movement.OnFinishedForcedRotation += () => turned = true;
            Vector3 lookAt = avatar.transform.position + new Vector3(0f, 0f, -3f);
            movement.SetLookAt(lookAt);
            Assert.True(World.WaitUntil(() => turned, 5f));
            Assert.True(Vector3.Dot(avatar.transform.forward, (lookAt - avatar.transform.position).normalized) > 0.999f);
            Assert.True(agent.updateRotation);
        }
    }
}
