/*
 * On Start, fetches the required BGVehicleSound as SoundInstance; overriding Starts call base
 * first.
 */
using UnityEngine;
using TORBENIA.UnityExtensions;

///Abstract base class for vehicle scripts.
[RequireComponent(typeof(BGVehicleSound))]
public abstract class BGVehicle : MonoBehaviour {

    public BGVehicleSound SoundInstance { get; private set; }

    protected virtual void Start()
    {
        SoundInstance = this.CheckComponentExists<BGVehicleSound>();
    }
}
