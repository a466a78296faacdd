// Stand-in for Master Audio (DarkTonic.MasterAudio.PlaylistController): a music player found by its
// GameObject name; it keeps its playlist, clip and volume, and fades the volume over frames.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        private static readonly List<PlaylistController> _instances = new List<PlaylistController>();

        private float _volume = 1f;
        private float _fadeFrom;
        private float _fadeTo;
        private float _fadeTime;
        private float _fadeElapsed;
        private bool _fading;

        public bool ControllerIsReady { get; private set; }

        // What the controller plays now (read by tests and the host; not Master Audio API).
        public string CurrentPlaylist { get; private set; }
        public string CurrentClip { get; internal set; }
        public float Volume => _volume;

        internal static PlaylistController Find(string controllerName)
        {
            _instances.RemoveAll(c => c == null);
            return _instances.Find(c => c.name == controllerName);
        }

        private void Awake()
        {
            _instances.Add(this);
            ControllerIsReady = true;
        }

        private void OnDestroy()
        {
            _instances.Remove(this);
        }

        public void FadeToVolume(float targetVolume, float fadeTime)
        {
            if (fadeTime <= 0f)
            {
                _volume = targetVolume;
                _fading = false;
                return;
            }
            _fadeFrom = _volume;
            _fadeTo = targetVolume;
            _fadeTime = fadeTime;
            _fadeElapsed = 0f;
            _fading = true;
        }

        internal void StartPlaylist(string playlistName)
        {
            CurrentPlaylist = playlistName;
            CurrentClip = null;
        }

        // The clip lists live in the audio assets, which are not here: the next or a random clip has no name.
        internal void NextClip()
        {
            CurrentClip = null;
        }

        private void Update()
        {
            if (!_fading) return;
            _fadeElapsed += Time.deltaTime;
            _volume = Mathf.Lerp(_fadeFrom, _fadeTo, _fadeElapsed / _fadeTime);
            if (_fadeElapsed >= _fadeTime) _fading = false;
        }
    }
}
