/*
 * Lets a falling powerup be caught or lost. A vehicle contact credits the vehicle through
 * BGPowerManager, and a floor contact only hides it. Disabling the object returns it to the pool.
 */
using TORBENIA.UnityExtensions;
using UnityEngine;
using DarkTonic.MasterAudio;


[RequireComponent(typeof(Rigidbody))]
public class BGPowerupCollision : MonoBehaviour {


    
    private Rigidbody _rigidbody;
    private void OnEnable()
    {
        // This runs on every enable, so a reused pooled powerup starts again with zero velocity.
        _rigidbody = this.CheckComponentExists<Rigidbody>();
        _rigidbody.ResetVelocities(); 
    }

    void OnTriggerEnter(Collider otherCollider)
    {
        if (otherCollider.tag == "Vehicle")
        {
            TORBENIASingleton<BGPowerManager>.Instance.CatchPowerup(otherCollider.GetComponentInParent<BGVehicleControlable>());
            gameObject.SetActive(false);
        }

        if (otherCollider.tag == "Floor")
        {
            gameObject.SetActive(false);
        }
    }
}
