using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Services
{
    // The debug overlay (DebugUIManager), drawn by the OnGUI pass.
    [Collection("Engine")]
    public class DebugOverlayTests : IDisposable
    {
        public DebugOverlayTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        private static void Hold(params Vector2[] fingers)
        {
            Input.SetTouches(fingers.Select(p => new Touch { position = p, phase = TouchPhase.Stationary }).ToArray());
        }

        [Fact]
        public void F12ShowsRoomAndPlayerStateInTheFirstRoom()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Assert.Empty(GUI.Drawn);

            Program.Do("key F12");
            Assert.Contains(string.Format("Room: {0} 1/{1}", PhotonNetwork.room.name, PhotonNetwork.room.maxPlayers), GUI.Drawn);
            Assert.Contains("Master Client", GUI.Drawn);
            Assert.Contains("Application ConnectionState: ConnectedToChannels", GUI.Drawn);
            Assert.Contains("CaptainZed", GUI.Drawn);
            Assert.Contains("Comm Channels: [3] Live_Global, Live_Alpha, Live_Workshop", GUI.Drawn);

            Program.Do("key F12");
            Assert.Empty(GUI.Drawn);
        }

        [Fact]
        public void FourFingerHoldWithTwoInRightCornersToggles()
        {
            Game.Boot();
            Vector2 bottomRight = new Vector2(1800, 100), topRight = new Vector2(1800, 1000), left = new Vector2(200, 500), middle = new Vector2(900, 500);

            // Three fingers, or four with only one in a corner, do nothing.
            Hold(bottomRight, topRight, left);
            World.Wait(1f);
            Hold(bottomRight, left, middle, new Vector2(300, 300));
            World.Wait(1f);
            Assert.Empty(GUI.Drawn);

            // Four with two in the right corners, held past 0.4 s, show it once; holding on hides it only
            // after 2.4 s more.
            Hold(bottomRight, topRight, left, middle);
            World.Wait(0.3f);
            Assert.Empty(GUI.Drawn);
            World.Wait(0.2f);
            Assert.NotEmpty(GUI.Drawn);
            World.Wait(2f);
            Assert.NotEmpty(GUI.Drawn);
            World.Wait(0.5f);
            Assert.Empty(GUI.Drawn);

            // Lifting the fingers starts the hold over.
            Hold();
            World.Wait(0.1f);
            Hold(bottomRight, topRight, left, middle);
            World.Wait(0.5f);
            Assert.NotEmpty(GUI.Drawn);
        }
    }
}
