// Stand-in for Master Audio (DarkTonic.MasterAudio.MasterAudio): sound is a device here, so the
// static API records what plays and stops (History, Playing) instead of making sound. There is no
// Master Audio prefab, so any named sound group plays and is recorded; playlists go to the
// PlaylistController named in the call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        /// <summary>One thing the audio device was told to do.</summary>
        public sealed class SoundEvent
        {
            public string Action;        // "Play", "Stop", "StartPlaylist", "TriggerClip"...
            public string Name;          // sound group, or playlist controller
            public string Detail;        // playlist or clip name
            public Transform Source;
            public bool FollowSource;
            public float Volume = 1f;
            public float? Pitch;
            public float Time;
            public override string ToString() => $"{Time:0.00} {Action} {Name}{(Detail != null ? " " + Detail : "")}";
        }

        private const int HISTORY_LIMIT = 1000;
        private static readonly List<SoundEvent> _history = new List<SoundEvent>();
        private static readonly List<SoundEvent> _playing = new List<SoundEvent>();

        /// <summary>Everything played, stopped and triggered, oldest first (the last 1000).</summary>
        public static IReadOnlyList<SoundEvent> History => _history;

        /// <summary>Sounds started and not stopped yet.</summary>
        public static IReadOnlyList<SoundEvent> Playing => _playing;

        public static bool SoundGroupExists(string sType)
        {
            return !string.IsNullOrEmpty(sType);
        }

        public static void PlaySound(string sType, float volumePercentage = 1f, float? pitch = null)
        {
            Play(sType, null, false, volumePercentage, pitch);
        }

        public static void PlaySound3DAndForget(string sType, Transform sourceTrans = null, bool attachToSource = false, float volumePercentage = 1f)
        {
            Play(sType, sourceTrans, attachToSource, volumePercentage, null);
        }

        public static void PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f)
        {
            Play(sType, sourceTrans, true, volumePercentage, null);
        }

        public static void StopAllOfSound(string sType)
        {
            if (!SoundGroupExists(sType))
            {
                Debug.LogWarning("MasterAudio: could not locate Sound Group '" + sType + "'.");
                return;
            }
            _playing.RemoveAll(s => s.Name == sType);
            Record(new SoundEvent { Action = "Stop", Name = sType });
        }

        public static void StopAllSoundsOfTransform(Transform sourceTrans)
        {
            foreach (SoundEvent sound in _playing.Where(s => s.Source == sourceTrans).ToList())
            {
                _playing.Remove(sound);
                Record(new SoundEvent { Action = "Stop", Name = sound.Name, Source = sourceTrans });
            }
        }

        public static void StartPlaylist(string playlistControllerName, string playlistName)
        {
            PlaylistController controller = Controller(playlistControllerName);
            if (controller == null) return;
            controller.StartPlaylist(playlistName);
            Record(new SoundEvent { Action = "StartPlaylist", Name = playlistControllerName, Detail = playlistName, Source = controller.transform });
        }

        public static void TriggerNextPlaylistClip(string playlistControllerName)
        {
            PlaylistController controller = Controller(playlistControllerName);
            if (controller == null) return;
            controller.NextClip();
            Record(new SoundEvent { Action = "TriggerNextClip", Name = playlistControllerName, Detail = controller.CurrentPlaylist, Source = controller.transform });
        }

        public static void TriggerRandomPlaylistClip(string playlistControllerName)
        {
            PlaylistController controller = Controller(playlistControllerName);
            if (controller == null) return;
            // This advances to the next clip, as TriggerNextPlaylistClip does. Master Audio
            // instead plays a clip picked at random.
            controller.NextClip();
            Record(new SoundEvent { Action = "TriggerRandomClip", Name = playlistControllerName, Detail = controller.CurrentPlaylist, Source = controller.transform });
        }

        public static void TriggerPlaylistClip(string playlistControllerName, string clipName)
        {
            PlaylistController controller = Controller(playlistControllerName);
            if (controller == null) return;
            controller.CurrentClip = clipName;
            Record(new SoundEvent { Action = "TriggerClip", Name = playlistControllerName, Detail = clipName, Source = controller.transform });
        }

        private static void Play(string sType, Transform source, bool follow, float volume, float? pitch)
        {
            if (!SoundGroupExists(sType))
            {
                Debug.LogWarning("MasterAudio: could not locate Sound Group '" + sType + "'.");
                return;
            }
            var sound = new SoundEvent { Action = "Play", Name = sType, Source = source, FollowSource = follow, Volume = volume, Pitch = pitch };
            _playing.Add(sound);
            if (_playing.Count > HISTORY_LIMIT) _playing.RemoveAt(0);
            Record(sound);
        }

        private static PlaylistController Controller(string playlistControllerName)
        {
            PlaylistController controller = PlaylistController.Find(playlistControllerName);
            if (controller == null)
            {
                Debug.LogWarning("MasterAudio: no Playlist Controller named '" + playlistControllerName + "'.");
            }
            return controller;
        }

        private static void Record(SoundEvent sound)
        {
            sound.Time = UnityEngine.Time.time;
            _history.Add(sound);
            if (_history.Count > HISTORY_LIMIT) _history.RemoveAt(0);
        }
    }
}
