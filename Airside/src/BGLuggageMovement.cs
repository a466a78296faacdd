/*
 * Moves one bag. OnEnable builds launch and bounce forces from base vectors, the bonus force and
 * the wave variance, mirrors them for left-to-right rounds and launches the bag. Each vehicle hit
 * that isn't a near-side contact plays a sound, resets velocity and applies the bounce force. The
 * visual spins on a random axis, re-rolled at launch and on every vehicle hit.
 */
using TORBENIA.UnityExtensions;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BGBaggage))]
public class BGLuggageMovement : MonoBehaviour {
	public Vector3 AdditiveForce;
	public Vector2 VarianceX;
	public Vector2 VarianceY;
	public Vector2 RotationSpeed;

	
	private static readonly Vector3 BASE_INITIAL_FORCE = new Vector3(90, 75, 0);
	private static readonly Vector3 BASE_BOUNCE_FORCE = new Vector3(20, 20, 0);
	private Vector3 _initialForce;
	private Vector3 _bounceForce;
	private Rigidbody _rigidbody;
	private int _bounceCount;
	private BGBaggage _baggage;
	private Vector3 _axis;
	private float _angle;

	void Update() {
		if(_baggage.LuggageCollision.Fading)
			return;

		// Only the child visual spins; the Rigidbody's rotation is untouched.
		_baggage.Visual.transform.Rotate(_axis, _angle * Time.deltaTime);

	}

	void OnEnable() {
		_rigidbody = this.CheckComponentExists<Rigidbody>();
		_baggage = this.CheckComponentExists<BGBaggage>();

		_rigidbody.ResetVelocities();

		// These fields are rebuilt from their base values in OnEnable, so a re-enabled pooled bag
		// applies AdditiveForce, the bonus force and the wave multipliers only once.
		_bounceForce = BASE_BOUNCE_FORCE + AdditiveForce;
		_bounceForce.x += TORBENIASingleton<BGGameManager>.Instance.BonusForce;
		Vector2 wave = TORBENIASingleton<BGLuggageManager>.Instance.GetWaveVariance();

		_bounceForce.x *= wave.x;
		_bounceForce.y *= wave.y;

		_initialForce = BASE_INITIAL_FORCE + AdditiveForce;
		_initialForce.x *= wave.x;
		_initialForce.y *= wave.y;
		
		// With zero AdditiveForce, zero bonus and variance (1,1), a left-to-right launch is (-90,
		// 150, 0) and its bounce is (-20, 20, 0).
		if(TORBENIASingleton<BGGameManager>.Instance.IsCurrentState(BGGameMode.LeftToRight)) {
			_initialForce.x *= -1;
			_bounceForce.x *= -1;
			_initialForce.y *= 2; // having more force for the left to right starting position - bigger wall
		}

		_rigidbody.AddForce(_initialForce);
		
		RandomizeRotation();
	}

	void OnCollisionEnter(Collision collision) {
		if(_baggage.LuggageCollision.Fading)
			return;

		if(collision.gameObject.tag == "Vehicle") {
			RandomizeRotation();

			// Contacts whose normal has a y within 0.1 of zero, such as side hits, get no bounce.
			if(!Extensions.AlmostEquals(collision.contacts[0].normal.y, 0, 0.1f)) {
				// SpawnDisplay renames the bag to "<name>_<template>", so a sound group must match
				// that full name; otherwise the medium-baggage sound plays.
				string soundName = _baggage.name;

				if(DarkTonic.MasterAudio.MasterAudio.SoundGroupExists(soundName)) {
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(soundName, transform);
				} else {
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(SoundNames.BG_MediumBaggage.ToString(), transform);
				}

				_rigidbody.ResetVelocities();
				Vector3 force = _bounceForce;
				// Each earlier bounce lowers the vertical force by 0.1: with y 20, the third
				// bounce (count 2) uses 19.8.
				force.y = _bounceForce.y * 1 - 0.1f * _bounceCount;

				BGVehicleControlable vehicle = collision.collider.GetComponentInParent<BGVehicleControlable>();

				// A Shifty with its powerup active pushes 1.3 times as hard sideways.
				if(vehicle.GetType() == typeof(BGShifty) && vehicle.IsPowerupActive()) {
					Vector3 shiftyForce = force;
					shiftyForce.x *= 1.3f;
					_rigidbody.AddForce(shiftyForce);
				} else {
					_rigidbody.AddForce(force);
				}

				_bounceCount++;
			}
		}
	}

	void RandomizeRotation() {
		// Each component lies between 0 and 1, so the axis never points into a negative direction.
		_axis = new Vector3(Random.Range(0f,1f), Random.Range(0f,1f), Random.Range(0f, 1f));
		_angle = Random.Range(RotationSpeed.x, RotationSpeed.y);
	}
}
