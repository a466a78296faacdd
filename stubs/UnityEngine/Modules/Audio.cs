// Stand-in for the Unity engine (UnityEngine.Audio.AudioMixer): keeps the values of its exposed parameters; there is no sound device.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            exposed[name] = value;
            return true;
        }

        // False (and 0) for a parameter that was never given a value.
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}
