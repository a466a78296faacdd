/*
 * Checks the game's audio around play. It covers taps recorded in Master Audio's history,
 * AudioManager's fade of the voice and effects mixer levels while a room loads, and their return
 * to the same levels, including after a failed room join. It also covers ScratchMusicOnDrag's
 * pitch bend. The first two tests boot the full game; the last builds only an AudioManager with a
 * new mixer and a turntable object.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Airside.Tests.Services
{
    // Sounds the game plays through Master Audio, the mixer fade around room changes
    // (AudioManager) and the DJ scratch on the music pitch (ScratchMusicOnDrag).
    [Collection("Engine")]
    public class AudioTests : IDisposable
    {
        public AudioTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        static float Level(string parameter)
        {
            float value;
            AudioManager.Instance.AudioMixerInstance.GetFloat(parameter, out value);
            return value;
        }

        [Fact]
        public void TapsPlaySoundsAndRoomChangeFadesVoiceAndEffects()
        {
            Game.Boot();
            // Only sounds played after this point are searched, so earlier history cannot satisfy
            // the assert.
            int before = MasterAudio.History.Count;
            Game.RegisterGuest();
            Game.CreateCharacter();
            Assert.Contains(MasterAudio.History.Skip(before), s => s.Action == "Play" && s.Name == SoundNames.AA_AVATAR_GENDER_SELECT_MALE.ToString());

            float voice = Level("voVolume"), effects = Level("sfxVolume");
            Game.Do("click LoggedInUI/PlayButton");
            // Starts at 0, the unfaded level, and keeps the lowest of the two levels seen on any
            // frame. Levels are sampled once a frame, for at most 600 frames, until the channels
            // connect.
            float quietest = 0f;
            for (int frame = 0; frame < 600 && ApplicationManager.Instance.ConnectionState != GameConstants.ConnectionState.ConnectedToChannels; frame++)
            {
                Game.Do("wait 0");
                quietest = Math.Min(quietest, Math.Min(Level("voVolume"), Level("sfxVolume")));
            }
            // Gives the fade time to come back before the levels are compared with those read
            // before Play.
            Game.Do("wait 1.2");

            Assert.True(quietest < -75f, "faded to " + quietest);
            Assert.Equal(voice, Level("voVolume"));
            Assert.Equal(effects, Level("sfxVolume"));
        }

        [Fact]
        public void FailedRoomJoinThenReturnRestoresLevels()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Game.Do("wait 1.2");
            float voice = Level("voVolume"), effects = Level("sfxVolume");
            // Another player fills the control room.
            PhotonServer.AddRemotePlayer("Live_Alpha_ControlRoom", "Other", "other", new RoomOptions { maxPlayers = 1 });

            // The map sends the player there; the join fails and the game takes the player back at once.
            ShardManager.Instance.SwitchRoom(SceneConstants.Scene.ControlRoom);
            Game.Do("wait 0.5");
            // The player counts as back only when in the Workshop with channels connected again,
            // within at most 15 s of game time.
            Assert.True(World.WaitUntil(() => SceneManager.GetActiveScene().name == "Workshop"
                && ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.ConnectedToChannels, 15f));
            Game.Do("wait 1.2");

            Assert.Equal(voice, Level("voVolume"));
            Assert.Equal(effects, Level("sfxVolume"));
        }

        [Fact]
        public void FastDragBendsMusicPitchAndBack()
        {
            GameObject audio = new GameObject("Audio");
            audio.SetActive(false);
            AudioMixer mixer = new AudioMixer();
            // The mixer is set while the object is inactive, so it is in place before
            // AudioManager's Awake runs on activation.
            audio.AddComponent<AudioManager>().AudioMixerInstance = mixer;
            audio.SetActive(true);
            ScratchMusicOnDrag turntable = new GameObject("Turntable").AddComponent<ScratchMusicOnDrag>();
            World.Wait(0.1f);
            float pitch;

            // A slow drag does nothing.
            turntable.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(100f, 0f) });
            World.Wait(0.1f);
            // GetFloat returning false shows that the 100-pixel drag never set the pitch
            // parameter.
            Assert.False(mixer.GetFloat("MusicPitch", out pitch));

            // A fast one bends the pitch up to 1 + PitchDelta at TimeToAnimate, and back to 1 at twice that;
            // drags during the scratch are ignored.
            turntable.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(200f, 0f) });
            World.Wait(0.3f);
            turntable.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(-200f, 0f) });
            mixer.GetFloat("MusicPitch", out pitch);
            // 0.3 s after the 200-pixel drag, the pitch reads between 2.0 and 2.2, even though a
            // reverse drag came in between.
            Assert.InRange(pitch, 2.0f, 2.2f);
            World.Wait(0.35f);
            mixer.GetFloat("MusicPitch", out pitch);
            // At 0.65 s the bend is over and the pitch is back to exactly 1.
            Assert.Equal(1f, pitch);
        }
    }
}
