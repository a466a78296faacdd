/*
 * After the base sound setup, makes the Swifty horn toot this vehicle's honk.
 */
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;


///Script of Swifty vehicle.


public class BGSwifty : BGVehicle 
{
    protected override void Start()
    {
        base.Start();
        SoundInstance.HonkSound = SoundNames.AA_Vehicles_Swifty_Horn_Toot;
    }
}
