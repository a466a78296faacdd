/*
 * Each time the object is enabled, grows its vertical scale from 0 to 1 over TimeToAnimate
 * seconds. While the Photon view is owned locally, it also keeps the object at the local player's
 * position every frame.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class CustomisationCurtain : MonoBehaviour {

	public static float TimeToAnimate = 0.7f;

	private float _elapsedTime;
	
	private Vector3 _initialScale;

	private PhotonView _photonView;
	
	//------------------------------------------------------------------------------------//


	private void Awake()
	{
		_initialScale = new Vector3(1, 0, 1);
	}
	
	//------------------------------------------------------------------------------------//
	
	private void OnEnable()
	{
		_elapsedTime = 0;
		
		transform.localScale = _initialScale;
		
		// Fetched in OnEnable, which runs before Update, so Update can use it.
		_photonView = GetComponent<PhotonView>();
	}
	
	//------------------------------------------------------------------------------------//
	
	private void Update ()
	{
		if (_elapsedTime < TimeToAnimate)
		{
			_elapsedTime += Time.deltaTime;
			
			// The last frame can pass TimeToAnimate, but Vector3.Lerp clamps, so the scale ends at
			// exactly one.
			transform.localScale = Vector3.Lerp(_initialScale, Vector3.one, _elapsedTime / TimeToAnimate);
		}
		
		if (_photonView.isMine)
		{
			transform.position = PlayerAPI.Instance.transform.position;
		}
	}
}
