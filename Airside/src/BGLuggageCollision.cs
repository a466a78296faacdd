/*
 * Handles trigger contacts of one bag. Hitting the floor plays a drop sound, costs time, tells
 * both managers and starts a blinking fade. Reaching the destination hides the bag and adds its
 * coins. While Fading is true, this class and BGLuggageMovement ignore further contacts.
 */
using System.Collections;
using TORBENIA.UnityExtensions;
using UnityEngine;


[RequireComponent(typeof(BGBaggage))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class BGLuggageCollision : MonoBehaviour {
	private Collider _collider;
	private BGBaggage _baggage;
	private Rigidbody _rigidbody;

	[HideInInspector]
	public bool Fading;


	void OnEnable() {
		_rigidbody = this.CheckComponentExists<Rigidbody>();
		_baggage = this.CheckComponentExists<BGBaggage>();
		_collider = this.CheckComponentExists<Collider>();
		// Clearing Fading here lets a re-enabled bag react again even if an earlier fade was cut
		// short.
		Fading = false;
	}

	void OnTriggerEnter(Collider otherCollider) {
		if(Fading)
			return;

		TORBENIADebug.LogFormat("On Trigger enter with : {0}", otherCollider.tag);

		if(otherCollider.gameObject.tag == "Baggage" || otherCollider.gameObject.tag == "Power") {
			Physics.IgnoreCollision(otherCollider, _collider);
			Physics.IgnoreLayerCollision(8, 8);
		}

		if(otherCollider.gameObject.tag == "Floor") {
			// The time penalty and the manager calls happen at once; the bag is hidden only at the
			// end of the fade.
			StartCoroutine(FadeOff());

			if(_baggage.CurrentBaggageType == BGBaggageType.Large ||
			   _baggage.CurrentBaggageType == BGBaggageType.Jumbo) {
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget("AA_Large_Luggage_Drop", transform);
			} else {
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget("AA_Small_Luggage_Drop", transform);
			}

			TORBENIASingleton<BGGameManager>.Instance.DroppedBaggage(_baggage.time);
			TORBENIASingleton<BGLuggageManager>.Instance.DroppedBaggage();
		}

		if(otherCollider.gameObject.tag == "Destination") {
			_baggage.gameObject.SetActive(false);

			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget("AA_Small_Drop_onto_Large_Luggage_Drop", transform);

			TORBENIASingleton<BGGameManager>.Instance.IncrementGamePoints(_baggage.coins);
			TORBENIASingleton<BGLuggageManager>.Instance.CaughtBaggage();
		}

		if(otherCollider.gameObject.tag == "BaggageGoDown") {
			_rigidbody.ResetVelocities();
		}
	}

	/// <summary>
	/// Each loop adds 0.4 plus 0.1 seconds, so with duration 2 the visual blinks off four times
	/// before the bag is deactivated.
	/// </summary>
	IEnumerator FadeOff() {
		TORBENIADebug.Log("Fading");
		Fading = true;

		float timer = 0;
		float blinkTimer = 0.1f;
		float duration = 2;
		float delayBlinkTimer = 0.4f;
		_rigidbody.ResetVelocities();

		while(timer < duration) {
			timer += delayBlinkTimer;
			yield return new WaitForSeconds (delayBlinkTimer);
			_baggage.Visual.SetActive(false);
			timer += blinkTimer;
			yield return new WaitForSeconds (blinkTimer);
			_baggage.Visual.SetActive(true);
		}

		_baggage.gameObject.SetActive(false);
		Fading = false;
	}
}
