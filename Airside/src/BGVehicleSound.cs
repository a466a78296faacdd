/*
 * Plays a vehicle's sounds at its own transform through MasterAudio after a given delay. Each call
 * starts its own coroutine, so overlapping calls play independently. PlayHonk plays HonkSound,
 * which each vehicle's Start assigns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class BGVehicleSound : MonoBehaviour
{
    //Simple little collects for Vehicle sounds
    [HideInInspector]
    public SoundNames HonkSound;
    public void PlayHonk(float delay)
    {
        PlaySound(HonkSound, delay);
    }

    public void PlaySound(SoundNames sound, float delay)
    {
        TORBENIADebug.LogFormat("[VEHSND:o]-Playing sound : {0} in {1}", sound.ToString(), delay);
        StartCoroutine(PlayCoroutineSound(sound, delay));
    }

    protected virtual IEnumerator PlayCoroutineSound(SoundNames sound, float delay)
    {
        yield return new WaitForSeconds(delay);
        TORBENIADebug.LogFormat("[VEHSND:o]- Play {0}", gameObject.name);
        // The enum member's name, through ToString, is the sound name MasterAudio receives.
        MasterAudio.PlaySound3DAndForget(sound.ToString(), transform);
    }
}
